/*
 * Static helpers for inbox messages: one loads a local image file into a sprite, returning null
 * when that fails, and one reorders and parses a hex color string.
 */
using System;
using Helpshift;
using Shared.Scripts.Rendering;
using UnityEngine;
using Alsanor.Services.ErrorAnalytics;
using Object = UnityEngine.Object;

using System.IO;

namespace PearlsPeril.HelpShift
{
  public class HelpshiftInboxHelper
  {
    public static Sprite LoadSpriteFromMessage(string path) { 
      if(string.IsNullOrEmpty(path)) {
        return null;
      }
      path = path.Replace("file://", string.Empty);
      if (!File.Exists(path)) {
        return null;
      }
      Sprite result = null;
      try {
        byte[] fileData = File.ReadAllBytes(path);
        // The 2×2 size is only a starting size; LoadImage resizes the texture to match the decoded
        // image.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(fileData);
        result = SpriteUtils.Create(tex);
      
        return result;
      } catch (Exception e) {
        // Read or decode errors are logged, and null is returned.
        Log.Warning(e, "Couldn't read sprite from Helpshift inbox message! Path: " + path);
        return result;
      }
    }

    public static Color GetColorFromString(string hexColor)
    {
      // Moves the two digits after '#' to the end: "#80FF0000" splits into "80" and "FF0000" and
      // becomes "#FF000080". Input shorter than three characters makes Substring throw.
      string stringA = hexColor.Substring(1, 2);
      string stringB = hexColor.Substring(3);
      hexColor = $"#{stringB}{stringA}";
      
      Color color;
      ColorUtility.TryParseHtmlString(hexColor, out color);
      return color;
    }
  }
}
