/*
 * Links a start and an end strategy into a cycle through their Next fields and returns the start
 * strategy.
 */
namespace tormedor.asteroids.strategy {
    internal static class StrategyFactory {
        public static AbstractStrategy Create(IController controller) {
            AbstractStrategy start = new StartStrategy(controller);
            AbstractStrategy end = new EndStrategy(controller);
            start.Next = end;
            end.Next = start;

            return start;
        }
    }
}
