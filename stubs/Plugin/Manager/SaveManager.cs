// Stand-in for the game plugin's SaveManager: game states as JSON files under the persistent data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using RentaBex.PlayReal.Plugin.Domain.GameState;
using UnityEngine;

namespace RentaBex.PlayReal.Plugin.Manager.Save
{
    /// <summary>Saves and reads game states; paths are relative to persistentDataPath, '\' separates folders.</summary>
    public static class SaveManager
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>Writes the state as JSON with type names, making the folders.</summary>
        public static void SaveGameState(GameStateBase gameState, string relativePath)
        {
            string path = FullPath(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(gameState, typeof(GameStateBase), Settings));
        }

        /// <summary>Reads every file that the pattern ('*' in its last segment) matches, by file name order.</summary>
        public static List<T> GetLocalGameState<T>(string pattern)
        {
            string path = FullPath(pattern);
            string folder = Path.GetDirectoryName(path);
            List<T> states = new List<T>();
            if (!Directory.Exists(folder))
                return states;

            string[] files = Directory.GetFiles(folder, Path.GetFileName(path));
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
                states.Add(JsonConvert.DeserializeObject<T>(File.ReadAllText(file), Settings));
            return states;
        }

        private static string FullPath(string relativePath)
        {
            string[] parts = relativePath.Split('\\', '/');
            return Path.Combine(Application.persistentDataPath, Path.Combine(parts));
        }
    }
}
