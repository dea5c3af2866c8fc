/*
 * Declares pause, set-row and playing calls for sync-controlled implementers.
 */
namespace Lorvetro
{
    interface ISyncTrackable
    {
        void Pause(bool b);
        void setRow(int row);
        void IsPlaying();
    }
}
