/*
 * Player states iTunes reports; only Playing switches the button to Pause.
 */
namespace iTunesInterop {
    #region Enums
    public enum ITPlayerState {
        ITPlayerStateStopped,
        ITPlayerStatePlaying,
        ITPlayerStateFastForward,
        ITPlayerStateRewind
    }   
    #endregion

}
