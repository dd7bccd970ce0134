/*
 * Searches for a launch angle, force and delay that score on target obstacles, by simulating
 * projectiles in integer steps. EnumerateCandidates sweeps a coarse grid of candidates and hands
 * each one to BestShot.Consider, which runs Evaluate and keeps the lowest RankResult score; it
 * then sweeps a fine grid around the best. Evaluate builds one SimContext that every projectile of
 * a shot shares. Launch or CreateProjectile creates each projectile, and Simulate steps it pixel
 * by pixel, calling Impact on terrain, on obstacles or near the launch point.
 */
using System;
using System.Collections.Generic;

internal static class ShotPlanner
{
    /// <summary>
    /// Converts a vector to whole degrees counter-clockwise from +x, with positive dy counted as
    /// 90. The code treats GameUtil.Sin/Cos as fixed point with 1024 as one. A linear search finds
    /// the first-quadrant angle, which is then mirrored into the quadrant given by the signs.
    /// </summary>
    private static int AngleOf(int dx, int dy)
    {
        // A vertical vector gives 90 or 270, and the zero vector gives 0.
        if (dx == 0)
        {
            if (dy != 0)
            {
                if (dy >= 0)
                {
                    return 90;
                }
                return 270;
            }
            return 0;
        }

        // Tangent in the same 1024 fixed point; Abs folds every quadrant into the first. For dx =
        // 10 and dy = 10 the slope is 1024, so the search stops at the first angle whose tangent
        // reaches 1.
        int slope = Math.Abs((dy << 10) / dx);
        int angle = 0;
        // If no angle below 90 reaches the slope, the loop ends at 90. A zero cosine also stops
        // it, which avoids a division by zero.
        for (; angle < 90; angle++)
        {
            int cos = GameUtil.Cos(angle);
            if (cos == 0 || (GameUtil.Sin(angle) << 10) / cos >= slope)
            {
                break;
            }
        }

        // Left with dy ≥ 0 mirrors to 180 − a, left with dy < 0 adds 180, and right with dy < 0
        // gives 360 − a.
        if (dy >= 0 && dx < 0)
        {
            angle = 180 - angle;
        }
        else if (dy < 0 && dx < 0)
        {
            angle += 180;
        }
        else if (dy < 0)
        {
            angle = 360 - angle;
        }

        return angle;
    }

    /// <summary>
    /// EnumerateCandidates yields nothing for any shape outside this set.
    /// </summary>
    internal static bool IsSolidKind(int kind)
    {
        return kind == 0 || kind == 1 || kind == 2 || kind == 9 || kind == 10 || kind == 11 || kind == 17 || kind == 19 || kind == 21 || kind == 49;
    }

    /// <summary>
    /// Squared distance from a point to the obstacle's box, which spans CenterX ± HalfWidth
    /// horizontally and Top − Thickness to Top vertically; inside the box it is zero. For CenterX
    /// 100, HalfWidth 20, Top 50, Thickness 10 and point (130, 60): dx = 10, dy = 10, result 200.
    /// </summary>
    private static long DistanceSquared(Obstacle obstacle, int x, int y)
    {
        int dx = Math.Max(0, Math.Abs(x - obstacle.CenterX) - obstacle.HalfWidth);
        int dy = Math.Max(0, Math.Max(obstacle.Top - obstacle.Thickness - y, y - obstacle.Top));
        return (long) dx * (long) dx + (long) dy * (long) dy;
    }

    /// <summary>
    /// Places a new projectile offset pixels from the launch point (TargetX, TargetY − 12, shifted
    /// by Scene.Offset) along angle, and gives it speed along the same angle.
    /// </summary>
    private static Projectile Launch(SimContext context, int angle, int weight, int spin, int offset)
    {
        Projectile projectile = new Projectile();
        projectile.X = context.Scene.TargetX + (offset * GameUtil.Cos(angle) >> 10);
        projectile.Y = context.Scene.TargetY - 12 - (offset * GameUtil.Sin(angle) >> 10) + context.Scene.Offset;

        // Mode 8 fixes speed at 30 regardless of strength; shape 49 gets 5 extra.
        int speed = context.Scene.Mode == 8 ? 30 : context.Scene.Shape == 49 ? context.Strength + 5 : context.Strength;
        projectile.VelX = speed * GameUtil.Cos(angle) >> 10;
        // The sine part is negated, so angles between 0 and 180 give a negative VelY.
        projectile.VelY = -(speed * GameUtil.Sin(angle) >> 10);

        projectile.Weight = weight;
        projectile.Grounded = context.Scene.Sticky;
        projectile.Spin = spin;
        // Fixed at launch; it later decides the direction of Behavior 1's sideways push.
        projectile.FacesRight = projectile.VelX >= 0;
        // Behavior 3 measures its heading from this origin.
        projectile.OriginX = projectile.X;
        projectile.OriginY = projectile.Y;
        return projectile;
    }

    /// <summary>
    /// Builds a projectile at an exact point and velocity, with no launch offset or speed rule.
    /// Grounded stays false, and Power, Phase and Behavior keep their defaults (100, −1, 0).
    /// </summary>
    private static Projectile CreateProjectile(int x, int y, int velX, int velY, int weight, int spin)
    {
        return new Projectile
        {
            X = x,
            Y = y,

            VelX = velX,
            VelY = velY,

            Weight = weight,
            Spin = spin,

            OriginX = x,
            OriginY = y
        };
    }

    /// <summary>
    /// Ends the projectile and settles its blast. Alarm obstacles within 60 pixels mark the shot
    /// Blocked, and target obstacles inside the radius earn falloff points. A blast within 60
    /// pixels of the launch point also blocks. The radius is 30 only for shape 21 in Mode 5;
    /// otherwise it is 40.
    /// </summary>
    private static void Impact(SimContext context, Projectile projectile, int x, int y, bool terrain = false)
    {
        projectile.Done = true;
        int radius = context.Scene.Shape == 21 && context.Scene.Mode == 5 ? 30 : 40;

        foreach (Obstacle obstacle in context.Scene.Obstacles)
        {
            long distance = DistanceSquared(obstacle, x, y);

            // 3600 is 60 squared. This check runs before the target filter, so alarms that are not
            // targets count too.
            if (obstacle.Alarm && distance < 3600L)
            {
                context.Result.Blocked = true;
            }

            if (!obstacle.Target || distance > radius * radius)
            {
                continue;
            }

            // A Stuck projectile already earned its direct-hit points and gets no splash. The
            // exception is a guided one ending on terrain, which gets 90 percent.
            bool guidedHit = (projectile.Guided && projectile.Stuck) & terrain;
            if (!projectile.Stuck || guidedHit)
            {
                // Within 10 pixels full power, within 20 pixels 80 percent, else 50. Power 100 at
                // distance² 250 gives 80, or 72 for a guided hit. Each division truncates, so
                // Power 33 at 50 percent gives 16.
                int falloff = distance <= 100L ? 100 : distance <= 400L ? 80 : 50;
                context.Result.Points += projectile.Power * falloff / 100 * (guidedHit ? 90 : 100) / 100;
                context.Result.Scored = true;
            }
        }

        // The 12 matches Launch's launch point, but Scene.Offset is not added here.
        int dx = x - context.Scene.TargetX;
        int dy = y - context.Scene.TargetY + 12;
        if (dx * dx + dy * dy < 3600)
        {
            context.Result.Blocked = true;
        }
    }

    /// <summary>
    /// Advances a projectile for up to maxSteps steps. Each step moves it by its velocity and then
    /// updates the velocity from push, spin and behavior. Everything is written to the shared
    /// context, so all projectiles of one shot add to one result.
    /// </summary>
    private static void Simulate(SimContext context, Projectile projectile, int maxSteps)
    {
        // OR keeps a Grounded flag that Evaluate already set.
        projectile.Grounded |= context.Scene.Sticky;

        for (int i = 0; i < maxSteps && !projectile.Done; i++)
        {
            projectile.Steps++;
            // Depth is the longest step count of any projectile, not their sum.
            context.Result.Depth = Math.Max(context.Result.Depth, projectile.Steps);
            // Odd steps are recorded as x, y and a flag that is 0 only on the first step.
            if (context.Result.Path != null && projectile.Steps % 2 == 1)
            {
                context.Result.Path.Add(new[] {projectile.X, projectile.Y, projectile.Steps == 1 ? 0 : 1});
            }

            // Leaving the scene, widened by 200 sideways and 1000 vertically, ends the flight with
            // no impact and no points.
            if (projectile.X < -200 || projectile.X > context.Scene.Width + 200 || projectile.Y < -1000 || projectile.Y > context.Scene.Height + 1000)
            {
                projectile.Done = true;
                break;
            }

            // A Bresenham line walk to the next position, so terrain and thin obstacles between
            // steps are not skipped.
            int startX = projectile.X;
            int startY = projectile.Y;
            int endX = projectile.X + projectile.VelX;
            int endY = projectile.Y + projectile.VelY;

            int deltaX = Math.Abs(endX - startX);
            int deltaY = Math.Abs(endY - startY);
            int stepX = endX < startX ? -1 : 1;
            int stepY = endY < startY ? -1 : 1;
            int error = deltaX - deltaY;

            int x = startX;
            int y = startY;
            while (true)
            {
                // Grounded projectiles pass through terrain, and negative y is never tested.
                if (!projectile.Grounded && context.Scene.Blocker != null && y >= 0 && context.Scene.Blocker.HitTest(x, y))
                {
                    projectile.X = x;
                    projectile.Y = y;
                    Impact(context, projectile, x, y, true);
                    break;
                }

                int distanceToTarget = Math.Abs(x - context.Scene.TargetX);

                // A non-guided projectile passing within 10 pixels horizontally and up to 24 above
                // the launch point blocks the shot. Mode 2 turns this check off.
                if (!projectile.Guided && context.Scene.Mode != 2 && distanceToTarget <= 10 && y >= context.Scene.TargetY - 24 && y <= context.Scene.TargetY)
                {
                    projectile.X = x;
                    projectile.Y = y;
                    context.Result.Blocked = true;
                    Impact(context, projectile, x, y);
                    break;
                }

                for (int j = 0; j < context.Scene.Obstacles.Length; j++)
                {
                    Obstacle obstacle = context.Scene.Obstacles[j];
                    long distance = DistanceSquared(obstacle, x, y);

                    // Closest approach to any target is tracked at every pixel; RankResult uses it
                    // to rank misses.
                    if (obstacle.Target && distance < context.Result.MinDistance)
                    {
                        context.Result.MinDistance = distance;
                    }

                    // A positive Span replaces the width measured from the left edge; otherwise
                    // the full 2 × HalfWidth is used.
                    int span = obstacle.Span > 0 ? obstacle.Span : obstacle.HalfWidth * 2;
                    // Guided projectiles hit anything within 8 pixels (64 = 8²) and fly on; others
                    // must be inside the box and stop there.
                    bool hit = projectile.Guided
                        ? distance <= 64L
                        : (x >= obstacle.CenterX - obstacle.HalfWidth && x < obstacle.CenterX - obstacle.HalfWidth + span && y >= obstacle.Top - obstacle.Thickness && y < obstacle.Top);

                    if (!hit)
                    {
                        continue;
                    }

                    if (obstacle.Alarm)
                    {
                        context.Result.Blocked = true;
                    }

                    // Only the first target hit earns direct points, the full Power.
                    if (obstacle.Target && !projectile.Stuck)
                    {
                        projectile.Stuck = true;
                        context.Result.Scored = true;
                        context.Result.Points += projectile.Power;
                    }

                    // A guided projectile keeps going and can touch more obstacles in the same
                    // walk.
                    if (!projectile.Guided)
                    {
                        projectile.X = x;
                        projectile.Y = y;
                        Impact(context, projectile, x, y);
                        break;
                    }
                }

                if (projectile.Done || (x == endX && y == endY))
                {
                    break;
                }

                // Both tests use twice the error from before either update, so a diagonal move
                // changes x and y together.
                int doubledError = 2 * error;
                if (2 * error > -deltaY)
                {
                    error -= deltaY;
                    x += stepX;
                }

                if (doubledError < deltaX)
                {
                    error += deltaX;
                    y += stepY;
                }
            }

            // After an impact the projectile stays at the hit pixel, not at endX/endY, and that
            // point closes the recorded path.
            if (projectile.Done)
            {
                if (context.Result.Path == null)
                {
                    break;
                }

                context.Result.Path.Add(new[] {projectile.X, projectile.Y, 1});
                break;
            }

            projectile.X = endX;
            projectile.Y = endY;

            // Push is scaled by weight. Whole hundreds of its accumulated size are added to
            // velocity in the push direction, and the rest carries over. For PushX −30 and Weight
            // 80, pushX is −24; after five steps RemX is 120, VelX drops by 1 and 20 remains.
            int pushX = context.Scene.PushX * projectile.Weight / 100;
            int pushY = context.Scene.PushY * projectile.Weight / 100;

            projectile.RemX += Math.Abs(pushX);
            projectile.RemY += Math.Abs(pushY);
            // Spin accumulates the same way and always adds to VelY: Spin 100 adds 1 every step,
            // Spin 50 every second step.
            projectile.SpinRem += projectile.Spin;

            if (projectile.RemX >= 100)
            {
                projectile.VelX += (pushX > 0 ? 1 : -1) * (projectile.RemX / 100);
                projectile.RemX %= 100;
            }

            if (projectile.RemY >= 100)
            {
                projectile.VelY += (pushY > 0 ? 1 : -1) * (projectile.RemY / 100);
                projectile.RemY %= 100;
            }

            if (projectile.SpinRem >= 100)
            {
                projectile.VelY += projectile.SpinRem / 100;
                projectile.SpinRem %= 100;
            }

            // Airborne latches once VelY turns positive and is never cleared here.
            if (projectile.VelY > 0)
            {
                projectile.Airborne = true;
            }

            // Behavior 1 waits at Phase −1 until Airborne. It then adds 1 to VelX toward
            // FacesRight once, and 2 on every later step.
            if (projectile.Behavior == 1)
            {
                if (projectile.Phase == 0)
                {
                    projectile.VelX += projectile.FacesRight ? 1 : -1;
                    projectile.Phase = 1;
                }
                else if (projectile.Phase == 1)
                {
                    projectile.VelX += projectile.FacesRight ? 2 : -2;
                }
                else if (projectile.Airborne)
                {
                    projectile.Phase = 0;
                }
            }

            // Once airborne, Behavior 3 replaces itself with a follower fired from where this step
            // began. The follower heads along the line from the origin to the current position at
            // Strength + 10. Weight and spin of 0 keep its velocity fixed, and it carries the same
            // Power.
            if (projectile.Behavior == 3 && projectile.Airborne)
            {
                int heading = AngleOf(projectile.X - projectile.OriginX, projectile.Y - projectile.OriginY);
                int speed = context.Strength + 10;

                Projectile follower = CreateProjectile(
                    startX,
                    startY,

                    speed * GameUtil.Cos(heading) >> 10,
                    -(speed * GameUtil.Sin(heading) >> 10),

                    0,
                    0
                );

                follower.Power = projectile.Power;
                Simulate(context, follower, 240);

                projectile.Done = true;
                break;
            }
        }
    }

    /// <summary>
    /// Lower is better. A clean score ranks at −Points × 1,000,000 and beats every miss. A miss
    /// ranks at 1,000,000,000 plus the closest target distance², capped at 100,000,000. Depth × 50
    /// and force break ties toward shorter, weaker shots. Example: 100 points, Depth 40 and force
    /// 12 give −99,997,988.
    /// </summary>
    internal static long RankResult(ShotResult result, int force)
    {
        return
            (result.Scored && !result.Blocked
                ? -(long) result.Points * 1000000L
                : 1000000000L + Math.Min(100000000L, result.MinDistance))
            + result.Depth * 50L
            + force;
    }

    /// <summary>
    /// A lazy search that yields once per evaluation, so the caller can spread the work; every loop
    /// stops when expired returns true. The third value goes to Consider, which passes it to
    /// Evaluate as the split delay, used only by shapes 17 and 19.
    /// </summary>
    internal static IEnumerable<bool> EnumerateCandidates(ShotScene scene, int minAngle, int maxAngle, int maxForce, BestShot best, Func<bool> expired)
    {
        if (!IsSolidKind(scene.Shape))
        {
            yield break;
        }

        bool spins = scene.Shape == 17 || scene.Shape == 19;
        // Mode 8 launches at a fixed speed, so only force 30 is tried.
        int startForce = scene.Mode == 8 ? 30 : Math.Min(2, maxForce);
        int endForce = scene.Mode == 8 ? 30 : maxForce;

        for (int force = startForce; force <= endForce && !expired(); force += 2)
        {
            for (int angle = minAngle; angle <= maxAngle && !expired(); angle += 2)
            {
                // Shapes 17 and 19 try delays 6, 12, 18, 24 and 30; other shapes try only 0.
                for (int spin = spins ? 6 : 0; spin <= (spins ? 30 : 0) && !expired(); spin += 6)
                {
                    if (angle == 90)
                    {
                        continue;
                    }

                    best.Consider(scene, angle, force, spin);
                    yield return true;
                }
            }
        }

        // Nothing was evaluated, so there is no best to refine.
        if (best.BestScore == long.MaxValue)
        {
            yield break;
        }

        // Copied before refining, so the window stays centered on the coarse best while Consider
        // improves it.
        int bestAngle = best.Angle;
        int bestForce = best.Force;
        int bestSpin = best.Spin;
        // The fine pass covers force ±2 (at least 1), angle ±3 and delay ±5 within 1 to 30, all
        // clamped to the caller's limits.
        int refineForce = scene.Mode == 8 ? 30 : Math.Max(1, bestForce - 2);

        for (int force = refineForce; force <= (scene.Mode == 8 ? 30 : Math.Min(maxForce, bestForce + 2)) && !expired(); force++)
        {
            for (int angle = Math.Max(minAngle, bestAngle - 3); angle <= Math.Min(maxAngle, bestAngle + 3) && !expired(); angle++)
            {
                for (int spin = spins ? Math.Max(1, bestSpin - 5) : 0; spin <= (spins ? Math.Min(30, bestSpin + 5) : 0) && !expired(); spin++)
                {
                    if (angle == 90)
                    {
                        continue;
                    }

                    best.Consider(scene, angle, force, spin);
                    yield return true;
                }
            }
        }
    }

    /// <summary>
    /// Simulates one shot and returns the combined result; the shape chooses a volley, a splitting
    /// carrier or a single projectile. A Blocked result always ends with Scored cleared.
    /// </summary>
    internal static ShotResult Evaluate(ShotScene scene, int angle, int strength, int delay, bool recordPath = false)
    {
        SimContext context = new SimContext(scene, strength, recordPath);

        int shape = scene.Shape;
        if (shape == 9 || shape == 2 || shape == 11)
        {
            // Shape 9 fires 4, shape 2 fires 3 (or 7 with ExtraShots) and shape 11 fires 5. Each
            // carries 100 / count power: 25, 33, 14 or 20.
            int count = shape == 9 ? 4 : shape == 2 ? (scene.ExtraShots ? 7 : 3) : 5;

            for (int i = 0; i < count; i++)
            {
                // Shape 9 fans out at −6, −2, 2 and 6 degrees. Shape 2 alternates 0, +5, −5, +10,
                // −10, +15, −15. Shape 11 keeps one angle and varies weight from 30 to 50 instead.
                int spread = shape == 9 ? -6 + 4 * i : shape == 2 ? (i == 0 ? 0 : (i + 1) / 2 * ((i % 2 == 1) ? 5 : -5)) : 0;

                int shotAngle = angle + spread;
                int weight = shape == 9 ? 40 : shape == 2 ? 80 : 30 + 5 * i;
                int spin = shape == 9 || shape == 11 ? 90 : 60;
                int offset = shape == 2 ? 20 : 40;

                Projectile projectile = Launch(context, shotAngle, weight, spin, offset);
                projectile.Power = 100 / count;
                Simulate(context, projectile, 240);
            }
        }
        else if (shape == 17 || shape == 19)
        {
            // The carrier flies for delay steps and splits only if it is still flying after
            // exactly that many.
            Projectile carrier = Launch(context, angle, shape == 17 ? 30 : 20, shape == 17 ? 100 : 50, 40);
            Simulate(context, carrier, delay);

            if (!carrier.Done && carrier.Steps == delay)
            {
                if (shape == 17)
                {
                    // Adds the bearing from the carrier back to the launch point to the launch
                    // angle, mirrored when the launch angle is below 90.
                    int splitAngle = angle + AngleOf(scene.TargetX - carrier.X, scene.TargetY - carrier.Y);
                    if (angle < 90)
                    {
                        splitAngle = 180 - splitAngle;
                    }

                    // Three fragments 15 degrees apart, placed 20 pixels out and 12 up. The >> 11
                    // gives them half the strength as speed, and each keeps the default Power of
                    // 100.
                    for (int j = -1; j <= 1; j++)
                    {
                        int fragmentAngle = splitAngle + 15 * j;
                        Projectile fragment = CreateProjectile(
                            carrier.X + (20 * GameUtil.Cos(fragmentAngle) >> 10),
                            carrier.Y - 12 - (20 * GameUtil.Sin(fragmentAngle) >> 10),

                            strength * GameUtil.Cos(fragmentAngle) >> 11,
                            -(strength * GameUtil.Sin(fragmentAngle) >> 11),

                            30,
                            100
                        );
                        Simulate(context, fragment, 240);
                    }
                }
                else
                {
                    // The drop first moves 8 pixels down in one step. If nothing stopped it, it
                    // restarts at rest with weight 20 and spin 50.
                    Projectile drop = CreateProjectile(carrier.X, carrier.Y, 0, 8, 0, 0);
                    Simulate(context, drop, 1);

                    if (!drop.Done)
                    {
                        drop.VelY = 0;
                        drop.Weight = 20;
                        drop.Spin = 50;
                        drop.Steps = 0;
                        Simulate(context, drop, 240);
                    }

                    // The carrier resumes, and its Steps continue counting from delay.
                    Simulate(context, carrier, 240);
                }
            }
        }
        else
        {
            // Any other shape gets weight 80 and spin 100, except weight 0 in Modes 2 and 8 and
            // spin 0 in Mode 8.
            int weight = shape == 49 ? 40 : shape == 21 ? 10 : shape == 10 ? 50 : shape == 1 ? 50 : (scene.Mode != 2 && scene.Mode != 8) ? 80 : 0;
            int spin = (shape == 1 || shape == 21) ? 50 : shape == 49 ? 70 : shape == 10 ? 80 : (scene.Mode != 8) ? 100 : 0;

            Projectile projectile = Launch(context, angle, weight, spin, 40);
            // Shape 1 in Mode 6 also passes through terrain.
            projectile.Grounded = scene.Sticky || (shape == 1 && scene.Mode == 6);

            if (shape == 21)
            {
                projectile.Behavior = 1;
                // Guided mode also shrinks Impact's radius to 30.
                projectile.Guided = scene.Mode == 5;
            }

            if (shape == 49)
            {
                projectile.Behavior = 3;
            }

            Simulate(context, projectile, 240);
        }

        if (context.Result.Blocked)
        {
            context.Result.Scored = false;
        }

        return context.Result;
    }

    internal sealed class ShotScene
    {
        public int TargetX;
        public int TargetY;
        public int Width;
        public int Height;
        public int PushX;
        public int PushY;

        public int Mode;
        public int Shape;

        public int Offset;

        public MapManager Blocker;
        public bool Sticky;
        public bool ExtraShots;

        public Obstacle[] Obstacles;
    }

    /// <summary>
    /// Alarm obstacles block the shot when hit or blasted nearby; Target obstacles earn points.
    /// </summary>
    internal sealed class Obstacle
    {
        public int CenterX;
        public int Top;
        public int HalfWidth;
        public int Span;
        public int Thickness;

        public bool Alarm;
        public bool Target;
    }

    /// <summary>
    /// Rem fields carry the leftover push and spin between steps.
    /// </summary>
    private sealed class Projectile
    {
        public int X;
        public int Y;

        public int VelX;
        public int VelY;

        public int Weight;
        public int Spin;
        public int Steps;

        public int RemX;
        public int RemY;
        public int SpinRem;
        /// <summary>
        /// −1 is Behavior 1's waiting state.
        /// </summary>
        public int Phase = -1;
        public int Behavior;

        public int OriginX;
        public int OriginY;

        public bool FacesRight;
        public bool Airborne;
        public bool Guided;
        public bool Grounded;
        public bool Done;
        public bool Stuck;

        public int Power = 100;
    }

    private sealed class SimContext
    {
        public ShotScene Scene;
        /// <summary>
        /// A struct field, so writes through Result change this context's copy in place.
        /// </summary>
        public ShotResult Result;
        public int Strength;

        public SimContext(ShotScene scene, int strength, bool recordPath)
        {
            if (recordPath)
            {
                Result.Path = new List<int[]>();
            }

            Scene = scene;
            Strength = strength;
            // The first target distance replaces this value; with no targets, RankResult caps it.
            Result.MinDistance = long.MaxValue;
        }
    }

    internal sealed class BestShot
    {
        internal ShotResult Result;

        internal int Angle;
        internal int Force;
        internal int Spin;
        internal int Tries;

        /// <summary>
        /// long.MaxValue means nothing has been considered yet.
        /// </summary>
        internal long BestScore = long.MaxValue;

        internal bool HasCleanScore => Result.Scored && !Result.Blocked;

        internal void Consider(ShotScene scene, int angle, int force, int spin)
        {
            // Paths are not recorded during the search.
            ShotResult result = Evaluate(scene, angle, force, spin, false);
            Tries++;

            long score = RankResult(result, force);

            // On a tie the earlier candidate is kept, so revisited grid points never replace it.
            if (score >= BestScore)
            {
                return;
            }

            BestScore = score;
            Result = result;

            Angle = angle;
            Force = force;
            Spin = spin;
        }
    }

    /// <summary>
    /// Being a struct, copies share only the Path list.
    /// </summary>
    internal struct ShotResult
    {
        public bool Scored;
        public bool Blocked;
        public int Points;
        public int Depth;
        public long MinDistance;
        public List<int[]> Path;
    }
}
