/*
 * Strategies pick one controller action per frame: Run returns the strategy to use next, and Next
 * hands out a chained successor after resetting it. DoRun handles emergencies first, and
 * GetInTarget then either fires or turns toward the target's angle byte.
 */
namespace tormedor.asteroids.strategy
{
    abstract class AbstractStrategy
    {
        IController controller;
        AbstractStrategy nextStrategy;

        public abstract AbstractStrategy Run(GameFrame currentGame);

        public AbstractStrategy(IController controller)
        {
            this.controller = controller;
        }

        protected IController Controller
        {
            get
            {
                return controller;
            }
        }

        /// <summary>
        /// Returns false once it has issued this frame's action: a hyperspace jump when a collision
        /// is near, or a left turn while the angle byte is -1.
        /// </summary>
        protected bool DoRun(GameFrame currentGame)
        {
            if (currentGame.HyperSpaceJump)
            {
                Controller.Hyperspace();
                return false;
            }
            else if (currentGame.GameState.WinkelByte == -1)
            {
                Controller.Left();
                return false;
            }
            return true;
        }

        public virtual void Reset()
        {
        }

        /// <summary>
        /// Reading Next resets the successor, so each handover starts it from its initial state.
        /// </summary>
        public AbstractStrategy Next
        {
            get
            {
                nextStrategy.Reset();
                return nextStrategy;
            }

            set
            {
                nextStrategy = value;
            }
        }

        /// <summary>
        /// After firing at a non-dangerous target of nonzero Size, the target is blocked with its
        /// target distance over 8, but only when that exceeds 3: a distance of 100 blocks it with
        /// 12, while anything under 32 is not blocked.
        /// </summary>
        protected void GetInTarget(GameFrame currentGame, Target target, bool isDangerous)
        {
            int winkelByte = currentGame.GameState.WinkelByte;
            if (winkelByte == target.Angle)
            {
                Controller.Fire();
                if (!isDangerous)
                    if (target.SpaceObject.Size != 0)
                    {
                        int delta = (int)(GameUtils.GetTarget(target.SpaceObject).Length / 8.0);
                        if (delta > 3)
                            currentGame.GameState.BlockTarget(target.SpaceObject, delta);
                    }
            }
            else
            {
                // Turns Right when the target lies less than half of the 256-step circle below the
                // current byte, counting across 0, otherwise Left. For example, 20 to 10 and 10 to
                // 250 turn right, and 250 to 10 turns left.
                if ((winkelByte - target.Angle + 256) % 256 < 128)
                {
                    Controller.Right();
                }
                else
                {
                    Controller.Left();
                }
            }
        }
    }

    class StartStrategy : AbstractStrategy
    {
        public StartStrategy(IController controler) : base(controler)
        {
        }

        /// <summary>
        /// Always stays in this strategy; the target counts as dangerous when it is the UFO or
        /// fewer than 3 asteroids remain, which keeps GetInTarget from blocking it.
        /// </summary>
        public override AbstractStrategy Run(GameFrame currentGame)
        {
            if (DoRun(currentGame))
                if (currentGame.GameState.WinkelByte != -1)
                {
                    var target = currentGame.SearchNearest(false);
                    if (target != null)
                        GetInTarget(currentGame, target, target.IsDangerous || currentGame.HasOnlyFewAsteroids);
                }
            return this;
        }
    }
}
