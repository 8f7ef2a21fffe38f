// Stand-in for Unity, the engine that runs the game: only the members that BelsaTro calls, on plain .NET.
// Coroutines run through at once, and an audio request really reads the .wav file behind its file:// address.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
        }

        // Creates the component on this object and calls its Awake, as Unity does
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            // Only Awake runs here, while Unity also calls OnEnable and then Start before the next
            // frame.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public class Component : Object
    {
        /// <summary>
        /// A component here has a name of its own that starts null, while in Unity it is its
        /// GameObject's name.
        /// </summary>
        public GameObject gameObject { get; internal set; }
    }

    public class Coroutine
    {
    }

    public class MonoBehaviour : Component
    {
        // Runs the routine through to its end: what it waits on has then completed
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
            return new Coroutine();
        }
    }

    public class AudioClip : Object
    {
    }

    public enum AudioType
    {
        WAV = 20
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            DataProcessingError
        }

        private readonly string url;
        internal AudioClip clip;

        internal UnityWebRequest(string url)
        {
            this.url = url;
        }

        public Result result { get; private set; }
        public string error { get; private set; }

        // Reads the file behind the address; a RIFF/WAVE file gives a clip
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path = new Uri(url).LocalPath;
            byte[] bytes = File.Exists(path) ? File.ReadAllBytes(path) : null;
            if (bytes == null)
            {
                result = Result.ConnectionError;
                error = "No such file";
            }
            else if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                result = Result.DataProcessingError;
                error = "Not a WAV file";
            }
            else
            {
                result = Result.Success;
                clip = new AudioClip();
            }
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.clip;
    }
}
