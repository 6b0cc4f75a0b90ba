// Stand-in for the game plugin's SaveManager: game states as JSON files under the persistent data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            string path = FullPath(pattern), folder = Path.GetDirectoryName(path);
            if (!Directory.Exists(folder))
                return new List<T>();
            return Directory.GetFiles(folder, Path.GetFileName(path)).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => JsonConvert.DeserializeObject<T>(File.ReadAllText(f), Settings)).ToList();
        }

        private static string FullPath(string relativePath) => Path.Combine(Application.persistentDataPath, Path.Combine(relativePath.Split('\\', '/')));
    }
}
