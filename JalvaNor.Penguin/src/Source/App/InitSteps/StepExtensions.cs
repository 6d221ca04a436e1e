/*
 * Wraps any step in StepWithLogging so its start, completion and failure are logged.
 */
namespace JalvaNor.Penguin.Source.App.InitSteps
{
    public static class StepExtensions
    {
        public static IStep WithLogging(this IStep step)
        {
            return new StepWithLogging(step);
        }
    }
}
