namespace Anims
{
    /// <summary>
    /// Finish dance (AnimController sets DanceId): a run that stands still.
    /// </summary>
    public class DanceAnim : RunAnim
    {
        public override void StartAnim()
        {
            Stop();
            base.StartAnim();
        }

        public override void EndAnim(bool resetForward)
        {
            base.EndAnim(true);
        }
    }
}
