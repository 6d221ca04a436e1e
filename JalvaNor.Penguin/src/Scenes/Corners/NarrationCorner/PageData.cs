    /*
     * Reads a page's layout XML into a reference size, a narration flag and one WordData per
     * element under "words". PageData sets Size before it creates any WordData, because each word
     * uses the page size to turn its pixel coordinates into a position relative to the page
     * centre.
     */
    using System.Linq;
    using UnityEngine;
    using System.Collections.Generic;
    using System.Xml;
    using JalvaNor.Penguin.Source.Util;
    using JalvaNor.Penguin.Util;


    namespace JalvaNor.Penguin.Scenes.Corners.NarrationCorner
    {
        public class PageData
        {
            public readonly Vector2 Size;
            public List<WordData> WordDatas;
            /// <summary>
            /// For a 1600 by 1000 page the ratio is 1.6.
            /// </summary>
            public float AspectRatio => Size.x / Size.y;
            public bool Narrate { get; }

            public PageData(XmlDocument document)
            {
                var success = true;
                XmlElement words = document.DocumentElement?["words"];
                // A missing or non-integer "narrate" attribute leaves narration off, and only the
                // value 1 turns narration on for the page.
                Narrate = int.TryParse(words.GetAttribute("narrate"), out var narrate) && narrate == 1;

                // 1000 is passed as the fallback for each dimension, and success records whether
                // both values parsed.
                success &= ParseUtil.ParseFloat(words.GetAttribute("ref-width"),  1000f, out var refWidth);
                success &= ParseUtil.ParseFloat(words.GetAttribute("ref-height"), 1000f, out var refHeight);
                if (!success)
                    PLog.Error($"PageData: Parse failed on ref-width ({words.GetAttribute("ref-width")}) or ref-height ({words.GetAttribute("ref-height")}) ");

                // Size must be set here, before the word loop, because WordData reads it.
                Size = new Vector2(refWidth, refHeight);

                XmlNodeList wordDataNodes = words?.ChildNodes;

                // The capacity counts all child nodes, but only element nodes become WordData
                // entries.
                WordDatas = new List<WordData>(wordDataNodes?.Count ?? 0);

                if (wordDataNodes != null) {
                    foreach (XmlNode node in wordDataNodes)
                        if (node.NodeType == XmlNodeType.Element)
                            WordDatas.Add(new WordData(node as XmlElement, this));
                }
            }
        }

        public class WordData
        {
            public string Text { get; }
            public string FontFamily { get; }
            public float FontSize { get; }
            public Color Color => color;
            public Vector2 RelativePosition { get; }
            public float Rotation { get; }
            public int Index { get; }
            public bool Narrate { get; }
            public bool IsLetterOrDigit { get; }

            private readonly Color color;

            public WordData(XmlElement wordElement, PageData pageData)
            {
                // 0 is passed as the fallback index.
                ParseUtil.ParseInt(wordElement.GetAttribute("index"), 0, out var index);
                Index = index;

                // Only the exact text "1" turns narration on. A missing attribute reads as an
                // empty string and gives false.
                Narrate = wordElement.GetAttribute("narrate").Equals("1");

                // A missing or invalid colour falls back to white.
                if (!ColorUtility.TryParseHtmlString(wordElement.GetAttribute("color"), out color))
                    color = Color.white;

                var success = true;
                success &= ParseUtil.ParseFloat(wordElement.GetAttribute("x"), 0f, out var posX);
                success &= ParseUtil.ParseFloat(wordElement.GetAttribute("y"), 0f, out var posY);
                if (!success)
                    PLog.Error($"PageData: Parse failed on x ({wordElement.GetAttribute("x")}) or y ({wordElement.GetAttribute("y")}) ");

                // Moves the origin to the page centre and makes up positive. On a 1000 by 1000
                // page, x=250 and y=100 give (-0.25, 0.4).
                RelativePosition = new Vector2(posX / pageData.Size.x - 0.5f, 0.5f - posY / pageData.Size.y);

                var rot = wordElement.GetAttribute("rotation");
                // A failed parse gives 0 rotation, whatever fallback is passed.
                Rotation = ParseUtil.ParseFloat(rot, 1f, out var floatRot) ? floatRot : 0f;

                Text = wordElement["value"]?.InnerText;
                // Null or empty text counts as false. Text longer than one character counts as
                // true. A single character counts as true only if it is a letter or digit, so "a"
                // gives true and "," gives false.
                IsLetterOrDigit = !string.IsNullOrEmpty(Text);
                if (IsLetterOrDigit)
                    if(Text?.Length <= 1) 
                       IsLetterOrDigit = Text.All(char.IsLetterOrDigit);

                FontFamily = wordElement.GetAttribute("font-family");
                // success still carries the x and y results, so the log below fires if any of x, y
                // or font-size fails to parse. 1 is passed as the font-size fallback.
                success &= ParseUtil.ParseFloat(wordElement.GetAttribute("font-size"), 1f, out var fs);
                FontSize = fs;

                if (!success)
                    PLog.Error($"PageData: Parse failed on x ({wordElement.GetAttribute("x")}) or y ({wordElement.GetAttribute("y")}) ");
            }
        }
    }
