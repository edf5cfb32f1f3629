/*
 * Holds the game's persistent numbers in two plain classes. CStats keeps play counters and
 * per-level records, and CRuntimeData keeps progress, bests, unlocks and settings and owns one
 * CStats. Both classes copy by value into arrays they already own and compare field by field, so a
 * snapshot taken with CopyFrom can later be checked with Equals to see whether anything changed.
 * CStats also writes and reads itself as a fixed binary record through BinaryWriter and
 * BinaryReader. Every array length and loop bound comes from the CRuntimeState constants rather
 * than from an array's Length.
 */
using System.IO;
using DALRIREN.Core;

namespace DALRIREN.GameState
{
    /// <summary>
    /// Lifetime play counters, plus per-level lives and completion flags for levels 0 to 99.
    /// </summary>
    public class CStats
    {
        /// <summary>
        /// Each counter is a plain int that is set on its own. Nothing in this class bounds a
        /// counter or ties the per-kind counts to a total such as Jumps.
        /// </summary>
        public int Jumps;
        public int SingleJumps;
        public int DoubleJumps;
        public int RollJumps;
        public int WallJumps;

        public int Rolls;
        public int LeftRolls;
        public int RightRolls;
        public int NormalRolls;
        public int RobotRolls;
        public int WallRolls;

        public int Robots;
        public int RedRobots;
        public int BlueRobots;
        public int GreenRobots;
        public int GoldRobots;
        public int NoirRobots;

        public int Coffees;

        public int GameOvers;
        public int Lives;
        public int LivesBurnt;
        public int LivesBlownUp;
        public int LivesDrowned;
        public int LivesShot;
        public int LivesRobot;
        public int LivesSpikes;

        public int Bombs;
        public int Crackers;
        public int Puddings;

        /// <summary>
        /// Fixed at 100 entries. CopyFrom, Equals, Save and Load all loop exactly 100 times, so
        /// both sides must have arrays of at least that length.
        /// </summary>
        public int[] LivesPerLevel = new int[CRuntimeState.NumLevels];
        /// <summary>
        /// Indexed by level number, like LivesPerLevel. Save writes the two arrays interleaved
        /// level by level, not as two separate blocks.
        /// </summary>
        public bool[] LevelCompleted = new bool[CRuntimeState.NumLevels];

        /// <summary>
        /// Copies values into this object's own arrays rather than sharing b's, so later changes to
        /// b do not show up here.
        /// </summary>
        public void CopyFrom(CStats b)
        {
            // b must not be null, because reading b.Jumps throws NullReferenceException before any
            // field has changed.
            Jumps = b.Jumps;
            SingleJumps = b.SingleJumps;
            DoubleJumps = b.DoubleJumps;
            RollJumps = b.RollJumps;
            WallJumps = b.WallJumps;

            Rolls = b.Rolls;
            LeftRolls = b.LeftRolls;
            RightRolls = b.RightRolls;
            NormalRolls = b.NormalRolls;
            RobotRolls = b.RobotRolls;
            WallRolls = b.WallRolls;

            Robots = b.Robots;
            RedRobots = b.RedRobots;
            BlueRobots = b.BlueRobots;
            GreenRobots = b.GreenRobots;
            GoldRobots = b.GoldRobots;
            NoirRobots = b.NoirRobots;

            Coffees = b.Coffees;

            GameOvers = b.GameOvers;
            Lives = b.Lives;
            LivesBurnt = b.LivesBurnt;
            LivesBlownUp = b.LivesBlownUp;
            LivesDrowned = b.LivesDrowned;
            LivesShot = b.LivesShot;
            LivesRobot = b.LivesRobot;
            LivesSpikes = b.LivesSpikes;

            Bombs = b.Bombs;
            Crackers = b.Crackers;
            Puddings = b.Puddings;

            // The loop fills the existing arrays. If b's arrays are shorter than NumLevels, it
            // throws part way through, after every scalar field has already been copied.
            for (int levelIndex = 0; levelIndex < CRuntimeState.NumLevels; levelIndex++)
            {
                LivesPerLevel[levelIndex] = b.LivesPerLevel[levelIndex];
                LevelCompleted[levelIndex] = b.LevelCompleted[levelIndex];
            }
        }

        /// <summary>
        /// Compares every field and returns at the first difference. Anything that is not a CStats,
        /// including null, is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            CStats objStats = obj as CStats;
            if (objStats == null)
            {
                return false;
            }

            // All scalar fields are checked before the level arrays are walked. The order affects
            // only the cost of the comparison, not its result.
            if (Jumps != objStats.Jumps)
            {
                return false;
            }

            if (SingleJumps != objStats.SingleJumps)
            {
                return false;
            }

            if (DoubleJumps != objStats.DoubleJumps)
            {
                return false;
            }

            if (RollJumps != objStats.RollJumps)
            {
                return false;
            }

            if (WallJumps != objStats.WallJumps)
            {
                return false;
            }


            if (Rolls != objStats.Rolls)
            {
                return false;
            }

            if (LeftRolls != objStats.LeftRolls)
            {
                return false;
            }

            if (RightRolls != objStats.RightRolls)
            {
                return false;
            }

            if (NormalRolls != objStats.NormalRolls)
            {
                return false;
            }

            if (RobotRolls != objStats.RobotRolls)
            {
                return false;
            }

            if (WallRolls != objStats.WallRolls)
            {
                return false;
            }


            if (Robots != objStats.Robots)
            {
                return false;
            }

            if (RedRobots != objStats.RedRobots)
            {
                return false;
            }

            if (BlueRobots != objStats.BlueRobots)
            {
                return false;
            }

            if (GreenRobots != objStats.GreenRobots)
            {
                return false;
            }

            if (GoldRobots != objStats.GoldRobots)
            {
                return false;
            }

            if (NoirRobots != objStats.NoirRobots)
            {
                return false;
            }


            if (Coffees != objStats.Coffees)
            {
                return false;
            }


            if (GameOvers != objStats.GameOvers)
            {
                return false;
            }

            if (Lives != objStats.Lives)
            {
                return false;
            }

            if (LivesBurnt != objStats.LivesBurnt)
            {
                return false;
            }

            if (LivesBlownUp != objStats.LivesBlownUp)
            {
                return false;
            }

            if (LivesDrowned != objStats.LivesDrowned)
            {
                return false;
            }

            if (LivesShot != objStats.LivesShot)
            {
                return false;
            }

            if (LivesRobot != objStats.LivesRobot)
            {
                return false;
            }

            if (LivesSpikes != objStats.LivesSpikes)
            {
                return false;
            }


            if (Bombs != objStats.Bombs)
            {
                return false;
            }

            if (Crackers != objStats.Crackers)
            {
                return false;
            }

            if (Puddings != objStats.Puddings)
            {
                return false;
            }


            // Both arrays are checked in one pass per level, and the first level where either
            // value differs ends the comparison.
            for (int levelIndex = 0; levelIndex < CRuntimeState.NumLevels; levelIndex++)
            {
                if (LivesPerLevel[levelIndex] != objStats.LivesPerLevel[levelIndex])
                {
                    return false;
                }

                if (LevelCompleted[levelIndex] != objStats.LevelCompleted[levelIndex])
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Keeps the default reference hash. Two equal instances can therefore hash differently, so
        /// do not rely on this for hashing by value.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }



        /// <summary>
        /// The binary layout is the field order itself: 29 Int32 values, then 100 pairs of Int32
        /// and Boolean, 116 + 500 = 616 bytes. Any change here must be matched in Load, or existing
        /// save data is read shifted.
        /// </summary>
        internal void Save(BinaryWriter writer)
        {
            // BinaryWriter writes each int as four little-endian bytes, so Jumps = 55 becomes the
            // bytes 37 00 00 00 at offset 0.
            writer.Write(Jumps);
            writer.Write(SingleJumps);
            writer.Write(DoubleJumps);
            writer.Write(RollJumps);
            writer.Write(WallJumps);

            writer.Write(Rolls);
            writer.Write(LeftRolls);
            writer.Write(RightRolls);
            writer.Write(NormalRolls);
            writer.Write(RobotRolls);
            writer.Write(WallRolls);

            writer.Write(Robots);
            writer.Write(RedRobots);
            writer.Write(BlueRobots);
            writer.Write(GreenRobots);
            writer.Write(GoldRobots);
            writer.Write(NoirRobots);

            writer.Write(Coffees);

            writer.Write(GameOvers);
            writer.Write(Lives);
            writer.Write(LivesBurnt);
            writer.Write(LivesBlownUp);
            writer.Write(LivesDrowned);
            writer.Write(LivesShot);
            writer.Write(LivesRobot);
            writer.Write(LivesSpikes);

            writer.Write(Bombs);
            writer.Write(Crackers);
            writer.Write(Puddings);

            // Each level takes five bytes: four for its lives and one for its flag (1 or 0). For
            // example, level 3's pair starts at byte 116 + 3 × 5 = 131.
            for (int levelIndex = 0; levelIndex < CRuntimeState.NumLevels; levelIndex++)
            {
                writer.Write(LivesPerLevel[levelIndex]);
                writer.Write(LevelCompleted[levelIndex]);
            }
        }

        /// <summary>
        /// Must read in exactly Save's order. A shorter stream throws from the reader before all
        /// fields are set, leaving earlier fields already overwritten.
        /// </summary>
        internal void Load(BinaryReader reader)
        {
            Jumps = reader.ReadInt32();
            SingleJumps = reader.ReadInt32();
            DoubleJumps = reader.ReadInt32();
            RollJumps = reader.ReadInt32();
            WallJumps = reader.ReadInt32();

            Rolls = reader.ReadInt32();
            LeftRolls = reader.ReadInt32();
            RightRolls = reader.ReadInt32();
            NormalRolls = reader.ReadInt32();
            RobotRolls = reader.ReadInt32();
            WallRolls = reader.ReadInt32();

            Robots = reader.ReadInt32();
            RedRobots = reader.ReadInt32();
            BlueRobots = reader.ReadInt32();
            GreenRobots = reader.ReadInt32();
            GoldRobots = reader.ReadInt32();
            NoirRobots = reader.ReadInt32();

            Coffees = reader.ReadInt32();

            GameOvers = reader.ReadInt32();
            Lives = reader.ReadInt32();
            LivesBurnt = reader.ReadInt32();
            LivesBlownUp = reader.ReadInt32();
            LivesDrowned = reader.ReadInt32();
            LivesShot = reader.ReadInt32();
            LivesRobot = reader.ReadInt32();
            LivesSpikes = reader.ReadInt32();

            Bombs = reader.ReadInt32();
            Crackers = reader.ReadInt32();
            Puddings = reader.ReadInt32();

            // The existing arrays are filled in place, so any reference already held to
            // LivesPerLevel or LevelCompleted sees the loaded values.
            for (int levelIndex = 0; levelIndex < CRuntimeState.NumLevels; levelIndex++)
            {
                LivesPerLevel[levelIndex] = reader.ReadInt32();
                // ReadBoolean reads one byte and treats any nonzero value as true, so an
                // unexpected byte in a flag slot loads as completed rather than failing.
                LevelCompleted[levelIndex] = reader.ReadBoolean();
            }
        }
    }

    /// <summary>
    /// Saved progress and settings: highest levels, per-level bests for 100 levels, two unlock
    /// flags, four volumes, screen scale and stats.
    /// </summary>
    public class CRuntimeData
    {
        /// <summary>
        /// The three max levels are plain ints, and nothing here checks them against NumLevels or
        /// against each other.
        /// </summary>
        public int JohnnyMaxLevel;
        public int JennyTrainingMaxLevel;
        public int JennyMaxLevel;

        /// <summary>
        /// The three best arrays are indexed by level number and have NumLevels entries each.
        /// CopyFrom and Equals walk all three in a single loop.
        /// </summary>
        public int[] BestLives = new int[CRuntimeState.NumLevels];
        public int[] BestCoffees = new int[CRuntimeState.NumLevels];
        public int[] BestTimes = new int[CRuntimeState.NumLevels];

        /// <summary>
        /// Unlocks and PendingUnlockMessages share the NumUnlocks index, and CopyFrom and Equals
        /// always handle entry i of both together.
        /// </summary>
        public bool[] Unlocks = new bool[CRuntimeState.NumUnlocks];
        public bool[] PendingUnlockMessages = new bool[CRuntimeState.NumUnlocks];

        /// <summary>
        /// Each entry stays in 0..10 when changed through the volume menu item.
        /// </summary>
        public int[] Volumes = new int[CRuntimeState.NumVolumes];

        /// <summary>
        /// Starts at 100.
        /// </summary>
        public int ScreenScale = 100;

        /// <summary>
        /// Stats is created with the object and never replaced here. CopyFrom copies into it, so a
        /// reference taken to Stats stays valid after a copy.
        /// </summary>
        public CStats Stats = new CStats();

        /// <summary>
        /// Copies element by element into this object's own arrays and copies the stats through
        /// CStats.CopyFrom, so no array or stats object is shared with b.
        /// </summary>
        public void CopyFrom(CRuntimeData b)
        {
            // As in CStats.CopyFrom, a null b throws on this first read before anything has
            // changed.
            JohnnyMaxLevel = b.JohnnyMaxLevel;
            JennyTrainingMaxLevel = b.JennyTrainingMaxLevel;
            JennyMaxLevel = b.JennyMaxLevel;

            // Each of b's three best arrays must hold at least NumLevels entries, or the copy
            // throws part way through with the earlier fields already copied.
            for (int levelIndex = 0; levelIndex < CRuntimeState.NumLevels; levelIndex++)
            {
                BestLives[levelIndex] = b.BestLives[levelIndex];
                BestCoffees[levelIndex] = b.BestCoffees[levelIndex];
                BestTimes[levelIndex] = b.BestTimes[levelIndex];
            }

            for (int unlockIndex = 0; unlockIndex < CRuntimeState.NumUnlocks; unlockIndex++)
            {
                Unlocks[unlockIndex] = b.Unlocks[unlockIndex];
                PendingUnlockMessages[unlockIndex] = b.PendingUnlockMessages[unlockIndex];
            }

            for (int volumeIndex = 0; volumeIndex < CRuntimeState.NumVolumes; volumeIndex++)
            {
                Volumes[volumeIndex] = b.Volumes[volumeIndex];
            }

            ScreenScale = b.ScreenScale;

            // Delegating to CStats.CopyFrom fills this object's own stats arrays in place instead
            // of taking over b's CStats instance.
            Stats.CopyFrom(b.Stats);
        }

        /// <summary>
        /// Checks the fields in declaration order and stops at the first difference. Null or any
        /// other type is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            CRuntimeData objData = obj as CRuntimeData;
            if (objData == null)
            {
                return false;
            }

            // Returns false at the first mismatch, checking the three scalar levels before the
            // level, unlock and volume loops.
            if (JohnnyMaxLevel != objData.JohnnyMaxLevel)
            {
                return false;
            }

            if (JennyTrainingMaxLevel != objData.JennyTrainingMaxLevel)
            {
                return false;
            }

            if (JennyMaxLevel != objData.JennyMaxLevel)
            {
                return false;
            }


            for (int levelIndex = 0; levelIndex < CRuntimeState.NumLevels; levelIndex++)
            {
                if (BestLives[levelIndex] != objData.BestLives[levelIndex])
                {
                    return false;
                }

                if (BestCoffees[levelIndex] != objData.BestCoffees[levelIndex])
                {
                    return false;
                }

                if (BestTimes[levelIndex] != objData.BestTimes[levelIndex])
                {
                    return false;
                }
            }


            for (int unlockIndex = 0; unlockIndex < CRuntimeState.NumUnlocks; unlockIndex++)
            {
                if (Unlocks[unlockIndex] != objData.Unlocks[unlockIndex])
                {
                    return false;
                }

                if (PendingUnlockMessages[unlockIndex] != objData.PendingUnlockMessages[unlockIndex])
                {
                    return false;
                }
            }


            for (int volumeIndex = 0; volumeIndex < CRuntimeState.NumVolumes; volumeIndex++)
            {
                if (Volumes[volumeIndex] != objData.Volumes[volumeIndex])
                {
                    return false;
                }
            }


            // ScreenScale is the last value checked before the method returns true.
            if (ScreenScale != objData.ScreenScale)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps the reference hash, as CStats does. Two instances that Equals reports as equal
        /// usually hash differently, so neither class works as a by-value dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
