/*
 * Holds one snapshot of a media player's playback details (file, show metadata, position,
 * duration, volume) and defines value equality over all fifteen fields. Two snapshots are equal
 * only when every field matches, so a change in any one of them is enough to tell two states
 * apart.
 */
using System;

namespace Boxee {
  public class BoxeeState {
    public string Filename;
    public string PlayStatus;
    public string VideoNo;
    public string Type;
    public string Show;
    public string Title;
    public string PlotOutline;
    public int Season;
    public int Episode;
    public string Thumb;
    public TimeSpan Time;
    public TimeSpan Duration;
    public int Percentage;
    public int FileSize;
    public int Volume;

    public override bool Equals(object obj) {
      if (obj != null && obj is BoxeeState) {
        BoxeeState state = (BoxeeState)obj;

        // Strings are compared by value with ==, so two separately built snapshots with identical
        // text and numbers are equal; two null strings also match each other.
        return Filename == state.Filename &&
               PlayStatus == state.PlayStatus &&
               VideoNo == state.VideoNo &&
               Type == state.Type &&
               Show == state.Show &&
               Title == state.Title &&
               PlotOutline == state.PlotOutline &&
               Season == state.Season &&
               Episode == state.Episode &&
               Thumb == state.Thumb &&
               Time == state.Time &&
               Duration == state.Duration &&
               Percentage == state.Percentage &&
               FileSize == state.FileSize &&
               Volume == state.Volume;
      }

      // Reached only for null or a non-BoxeeState argument, where object's reference equality
      // returns false.
      return base.Equals(obj);
    }
  }
}
