// Stand-in for Unity's UnityEngine.Time, LayerMask, YieldInstruction, Coroutine and the WaitFor* instructions (engine stand-in): real frame clock, layer table and coroutine waits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public sealed class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static float s_Time;
        internal static float s_DeltaTime;
        internal static float s_UnscaledTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_FixedTime;
        internal static float s_FixedDeltaTime = 0.02f;
        internal static float s_TimeScale = 1f;
        internal static float s_LevelLoadTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;

        public static float time { get { return s_InFixedStep ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }
        /// <summary>
        /// Unlike Unity, which smooths this value across recent frames, this stub returns the plain
        /// frame delta unchanged, and it also ignores the fixed-step switch that time and deltaTime
        /// honour.
        /// </summary>
        public static float smoothDeltaTime { get { return s_DeltaTime; } }
        public static float unscaledTime { get { return s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float fixedTime { get { return s_FixedTime; } }
        public static float fixedDeltaTime { get { return s_FixedDeltaTime; } set { s_FixedDeltaTime = Math.Max(value, 0.0001f); } }
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = Math.Max(value, 0f); } }
        public static int frameCount { get { return s_FrameCount; } }
        public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
        /// <summary>
        /// This stub counts from the moment the Time class is first initialised, so the value is
        /// the process stopwatch's elapsed seconds rather than seconds since the player started.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

        internal static void StandInReset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = s_LevelLoadTime = 0f;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            s_InFixedStep = false;
        }
    }

    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            // This stub fixes the layer table at construction: the built-in layers plus a
            // hard-coded user list written from slot 8 upward. Unity instead reads layer names
            // from the project's settings.
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
            string[] user = { "Vehicle", "Wheel", "DrivableSurface", "Projectile", "SeekingProjectile", "Pickup-Racebooster", "Portal",
                "PortalProjectile", "OnlyCollideWithGround", "OnlyCollideWithVehicle", "VehicleJustPortaled", "VehicleOutOfBounds", "Particles", "Checkpoint" };
            for (int i = 0; i < user.Length; i++) s_Names[8 + i] = user[i];
        }

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_Names.Length; i++)
                if (s_Names[i] != null && s_Names[i] == layerName) return i;
            return -1;
        }

        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? (s_Names[layer] ?? "") : ""; }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    // The running state of one coroutine; StandInEngine steps it.
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, Seconds, FixedStep, EndOfFrame, Routine, Custom }

        internal MonoBehaviour m_Owner;
        internal string m_MethodName;
        internal IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal Wait m_Wait;
        internal int m_Frame;
        internal float m_Until;
        internal int m_FixedStep;
        internal IStandInWait m_Custom;
        internal bool m_Done;
        internal bool m_Running;

        internal Coroutine() { }
    }

    internal interface IStandInWait
    {
        bool keepWaiting { get; }
    }
}
