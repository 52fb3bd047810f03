/*
 * When DoRun allows it and winkelByte is known, steers through GetInTarget toward the target
 * returned by SearchNearest(true). Once a frame has neither asteroids nor a UFO, it prints the
 * time and score and hands control to its Next strategy.
 */
using System;

namespace tormedor.asteroids.strategy {

    internal class EndStrategy : AbstractStrategy {

        public EndStrategy(IController controler)
            : base(controler) {
        }

        public override AbstractStrategy Run(GameFrame currentGame) {

                if (DoRun(currentGame)) {

                    if (currentGame.GameState.WinkelByte != -1) {
                        Target target = currentGame.SearchNearest(true);
                        if (target != null)
                            GetInTarget(currentGame, target, true);
                    }
                }


            if (!currentGame.HasAsteroids && currentGame.Ufo == null) {
                Console.WriteLine("[End] Strategy finish at {0} {1}", currentGame.GameState.Time, currentGame.Score);
                return Next;
            }

            return this;
        }

        /// <summary>
        /// Wraps the offset from a point to the screen centre into [-512, 512) horizontally and
        /// [-384, 384) vertically; x = 0 gives 512, which wraps to -512.
        /// </summary>
        private Vector GetCenter(int x, int y) {
            int x2 = (Const.WIDTH / 2) - x;
            while (x2 < -Const.WIDTH / 2)
                x2 += Const.WIDTH;
            while (x2 >= Const.WIDTH / 2)
                x2 -= Const.WIDTH;

            int y2 = (Const.HEIGHT / 2) - y;
            while (y2 < -Const.HEIGHT / 2)
                y2 += Const.HEIGHT;
            while (y2 >= Const.HEIGHT / 2)
                y2 -= Const.HEIGHT;

            return Vector.CreateCartesian(x2, y2);
        }
    }
}
