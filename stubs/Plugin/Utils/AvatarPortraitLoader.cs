// Stand-in for the game plugin's AvatarPortraitLoader: there are no avatars here, so a blank sprite.
using com.zenmerix;
using UnityEngine;
using UnityEngine.UI;

namespace RentaBex.PlayReal.Plugin.Utils
{
    /// <summary>Puts a player's portrait into an image.</summary>
    public static class AvatarPortraitLoader
    {
        /// <summary>Sets the blank placeholder sprite, whatever the player.</summary>
        public static void LoadPlayerAvatar(Player player, Image image)
        {
            image.sprite = new Sprite { name = "AvatarPlaceholder" };
        }
    }
}
