/*
 * Stores and finds theatre recordings on disk. SaveFile writes a thumbnail PNG, a WAV track and
 * the save record under one new GUID, and a user setting decides between a temporary and a
 * permanent directory. GetTheatreSaveFiles reads back the .peng records from the permanent
 * directory, and RemoveFile deletes a record and its files there. The permanent directory depends
 * on the currently loaded bundle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public static class TheatreSaveFiles
    {
        /// <summary>
        /// Lists only the permanent directory, so temporary saves are not returned.
        /// Directory.GetFiles throws if the directory does not exist.
        /// </summary>
        public static List<TheatreSaveFile> GetTheatreSaveFiles()
        {
            var directory = TheatreDirectory;
            
            var theatreSaveFiles = new List<TheatreSaveFile>();
            
            var files = Directory.GetFiles(directory, "*.peng");

            foreach (var file in files)
            {
                if (File.Exists(file))
                {
                    var saveFile = StorageManager.LoadFile<TheatreSaveFile>(file);
                    theatreSaveFiles.Add(saveFile);
                }
            }

            return theatreSaveFiles;
        }

        public static TheatreSaveFile SaveFile(string json, Texture2D thumbnail, AudioClip audio)
        {
            // One GUID names the record, the thumbnail and the audio file, which ties all three to
            // the same recording.
            var guid = Guid.NewGuid().ToString();
            
            string imagePath = null;
            string audioPath = null;
            
            var guidString = "MOVIE-" + guid + ".peng";
            
            // When the save setting is off, the recording goes to the temporary directory, and
            // Temp is set so that Load looks there for the audio.
            var temp = !SettingsManager.Instance.GetBooleanSetting("settings_settings_theatre_save");
        
            var directory = temp ? TheatreTempDirectory : TheatreDirectory;
            
            PLog.Info($"[TheatreDirectory] {directory}");
            
            if (thumbnail != null)
            {
                // Paths are stored relative to the directory, as in thumbnails/IMAGE-<guid>.png,
                // and are joined with a directory again on load or removal.
                imagePath = Path.Combine("thumbnails", "IMAGE-" + guid + ".png");
                StorageManager.SaveFile(Path.Combine(directory, imagePath), thumbnail.EncodeToPNG());
            }
            
            if (audio != null)
            {
                audioPath = Path.Combine("audio", "AUDIO-" + guid + ".wav");
                StorageManager.SaveFile(Path.Combine(directory, audioPath),WavUtility.FromAudioClip(audio));
            }

            // ThumbnailPath and AudioPath stay null when no thumbnail or audio was given, and
            // TheatrePlayer.Load skips the audio when its path is empty.
            var file = new TheatreSaveFile
            {
                SaveId = guidString,
                Temp = temp,
                Created = DateTime.Now,
                JsonData = json,
                ThumbnailPath = imagePath,
                AudioPath = audioPath
            };

            StorageManager.SaveFile(Path.Combine(directory, file.SaveId), file);

            // In the editor, a plain copy of the JSON is also written to a Debug folder.
            if (Application.isEditor)
            {
                Directory.CreateDirectory(Path.Combine(directory, "Debug"));
                var file_path = Path.Combine(directory, "Debug", $"{guidString}.json");
                PLog.Info(file_path);
                File.WriteAllText(file_path, file.JsonData);
            }
            
            return file;
        }

        /// <summary>
        /// Each file is deleted only when its path is set, and all three paths are joined with the
        /// permanent directory.
        /// </summary>
        public static void RemoveFile(TheatreSaveFile file)
        {
            if (!string.IsNullOrEmpty(file.SaveId))
            {
                StorageManager.DeleteFile(Path.Combine(TheatreSaveFiles.TheatreDirectory, file.SaveId));
            }
            
            if (!string.IsNullOrEmpty(file.ThumbnailPath))
            {
                StorageManager.DeleteFile(Path.Combine(TheatreSaveFiles.TheatreDirectory, file.ThumbnailPath));
            }
            
            if (!string.IsNullOrEmpty(file.AudioPath))
            {
                StorageManager.DeleteFile(Path.Combine(TheatreSaveFiles.TheatreDirectory, file.AudioPath));
            }
        }
        
        /// <summary>
        /// Keyed by the current bundle's UpdateKey, so each bundle keeps its own theatre saves.
        /// With no bundle loaded, a fixed key is used.
        /// </summary>
        public static string TheatreDirectory
        {
            get
            {
                if (AppController.Instance.CurrentBundle != null)
                {
                    return StorageManager.Instance.GetTheatreDirectory(AppController.Instance.CurrentBundle.Meta.UpdateKey);
                }
                
                return StorageManager.Instance.GetTheatreDirectory("a69e3171-22dd-4b70-be9e-1995f19bef1f");
                
            }
        }

        public static string TheatreTempDirectory => StorageManager.Instance.GetTempDirectory();
    }
}
