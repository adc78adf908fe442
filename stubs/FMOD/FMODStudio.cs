// Stand-in for FMOD for Unity (FMODUnity, FMOD.Studio), written for this project's stand-in engine:
// it plays nothing; it keeps the event instances that run and the volume of each bus.
using System;
using System.Collections.Generic;
using FMOD.Studio;

namespace FMODUnity
{
    /// <summary>
    /// The path of an event (or snapshot) in the FMOD project.
    /// </summary>
    [Serializable]
    public struct EventReference
    {
        public string Path;

        public override string ToString() => Path;
    }

    /// <summary>
    /// Creates event instances and finds buses; <see cref="PlayingInstances"/> lists what plays.
    /// </summary>
    public static class RuntimeManager
    {
        private static readonly Dictionary<string, Bus> Buses = new Dictionary<string, Bus>();
        internal static readonly List<EventInstance> Playing = new List<EventInstance>();

        /// <summary>
        /// The event paths started and not yet stopped, for the host's dump.
        /// </summary>
        public static IReadOnlyList<EventInstance> PlayingInstances => Playing;

        public static EventInstance CreateInstance(EventReference eventReference) => new EventInstance(eventReference.Path);

        public static Bus GetBus(string path)
        {
            if (!Buses.TryGetValue(path, out var bus))
            {
                bus = new Bus(path);
                Buses[path] = bus;
            }
            return bus;
        }
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    /// <summary>
    /// One playing copy of an event.
    /// </summary>
    public class EventInstance
    {
        public string Path { get; }

        internal EventInstance(string path)
        {
            Path = path;
        }

        public void start()
        {
            if (!FMODUnity.RuntimeManager.Playing.Contains(this))
            {
                FMODUnity.RuntimeManager.Playing.Add(this);
            }
        }

        public void stop(STOP_MODE mode) => FMODUnity.RuntimeManager.Playing.Remove(this);

        public void release()
        {
        }

        public override string ToString() => Path;
    }

    /// <summary>
    /// A mixer bus with its volume.
    /// </summary>
    public class Bus
    {
        public string Path { get; }

        public float Volume { get; private set; } = 1f;

        internal Bus(string path)
        {
            Path = path;
        }

        public void setVolume(float volume) => Volume = volume;
    }
}
