/*
 * Common control surface BoardControl uses to drive each step.
 */
namespace OnMyWay.Controls
{
    public interface IStep
    {
        void Begin();
        void Pause();
        void Resume();
        void Stop();
    }
}
