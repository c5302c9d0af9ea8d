/*
 * A serializable selector whose enum name, lowercased, names a themed iso sprite.
 */
namespace PearlsPeril.Theme
{
  using System;

  [Serializable]
  class FeatureIsoItem
  {
    public IsoType isoType;
    public enum IsoType
    {
      Tournament,
      Collections,
      AdventureClubs,
      JunesJourney 
    }
  }
}
