/*
 * Holds the sprites, colours, particle prefabs, fonts and extra asset collections used by the
 * games as one asset created from the editor's asset menu. The public fields are set in the
 * inspector, and the digit and letter palettes are serialized private lists exposed through
 * properties. Two methods derive values from this data: one finds an extra asset collection by
 * type, the other picks colours from the digit palette for a given count.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace JalvaNor.Penguin.Scenes.Games.View
{
    [CreateAssetMenu(menuName = "Games/Game asset collection")]
    public class GameAssetCollection : ScriptableObject
    {
        [Header("Square cards")]
        // SQUARE
        public Sprite CardSquareSprite;
        public Sprite CardSquareShadow;
        public Sprite CardSquareOutline;
        public Sprite Rectangle;
        public Sprite RectangularOutline;
        
        [Header("Round cards")]
        // CIRCLE
        public Sprite CardCircle;
        public Sprite CardCircleShadow;
        public Sprite CardCircleSmall;
        public Sprite CardCircleSmallShadow;
        public Sprite CardCircleBig;
        public Sprite CardCircleBigShadow;
        public Sprite CircleOutlineNarrow;
        public Sprite CircleOutlineFat;
        
        [Header("Icons")]
        // ICONS
        public Sprite CardBackIcon;

        public Sprite IconCross;
        public Sprite IconCheck;

        public Sprite IconAudio;
        public Sprite IconAudioBig;

        [Header("Colors")]
        // COLORS
        public ColorReference CardIconColor;

        public ColorReference CheckColor;
        public ColorReference CrossColor;
        public ColorReference TransparentColor;

        public ColorReference NumberRepresentationColor;
        public ColorReference NumberRepresentationColorInactive;


        public ColorReference StoryNumberRepresentationColor;
        public ColorReference StoryNumberRepresentationColorInactive;
        /// <summary>
        /// Wraps the serialized digitColors list; assigning a new list changes the palette used by
        /// GetUniqueDigitColors.
        /// </summary>
        public List<ColorReference> DigitColors { get => digitColors; set => digitColors = value; }
        public List<ColorReference> LetterColors { get => letterColors; set => letterColors = value; }
        
        // BACKGROUND
        public Sprite BackgroundSprite;
        [Header("Background")]
        public Color BackgroundPatternColor = Color.white;
        
        [Header("Particles")]
        // PARTICLE PREFABS
        public ParticlePlayer PositiveParticlePrefab;
        public ParticleSystem TrailParticles;
        public ParticleSystem CircleParticles;
        
        [Header("Fonts")]
        // FONTS
        public TMP_FontAsset LabelFont;
        public Material LabelFontMaterial;
        public TMP_FontAsset BoldLabelFont;
        public Material BoldLabelFontMaterial;
        public TMP_FontAsset NumberFont;
        public Material NumberFontMaterial;
        public float FontSize;
        
        [SerializeField] private List<ColorReference> digitColors;
        [SerializeField] private List<ColorReference> letterColors;

        [Header("Separate asset collections")]
        public List<GameExtraAssetCollection> AssetCollections;

        [Header("Puzzle")]
        public PuzzleGame.PuzzleAssets PuzzleAssets;

        [Header("Spot differences")]
        public Games.SpotDifferences.SpotDifferencesProgress SpotDifferencesProgressPrefab;

        /// <summary>
        /// Returns the first extra collection of type T in list order, or null when none matches.
        /// </summary>
        public T GetAssetCollection<T>() where T : GameExtraAssetCollection => 
            AssetCollections.Find(collection => collection is T) as T;

        /// <summary>
        /// When count is larger than the number of distinct palette colours, colours are repeated
        /// and the result holds exactly count entries. Otherwise count distinct colours are drawn
        /// at random.
        /// </summary>
        public IEnumerable<Color> GetUniqueDigitColors(int count)
        {
            // Palette entries are converted to Color and collected in a set, so repeated colours
            // count once; a palette of red, red and blue gives two distinct colours.
            HashSet<Color> distinctColors = new();
            foreach (ColorReference colorReference in digitColors)
                distinctColors.Add(colorReference);

            if (count > distinctColors.Count)
            {
                // Repeats are allowed here; with the palette above and a count of 3, three colours
                // are drawn by palette index through ManagedRandom.
                List<Color> result = new(count);
                ManagedRandom random = new(digitColors.Count);
                for (int i = 0; i < count; i++)
                    result.Add(digitColors[random.GetRandom()]);

                return result;
            }
            else
            {
                // With the palette above and a count of 2, entries are drawn until both red and
                // blue are in the set; the set gives no guaranteed order.
                HashSet<Color> result = new();
                // Loops until count distinct colours are found. The check above ensures the palette
                // holds at least count distinct colours. An empty palette with count 0 returns an
                // empty set.
                while (result.Count < count)
                    result.Add(digitColors[UnityEngine.Random.Range(0, digitColors.Count)]);

                return result;
            }
        }
    }
    
    
}
