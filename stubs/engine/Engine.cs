// Stand-in for the maker's framework (engine.pools, engine.utils, engine.Ad) and for the sound device,
// ad, app-store, game-center and share services behind it: the members the game calls, written from
// those calls. The services print what they are asked; no ad is shown, nothing is bought, nobody is
// signed in, and the sound device is a printed line.
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>The debug flag: off.</summary>
public static class LG
{
    public static bool Debug = false;
}

namespace engine.pools
{
    public class GameObjectPool
    {
        private static readonly Dictionary<GameObject, GameObjectPool> _owners =
            new Dictionary<GameObject, GameObjectPool>();

        private readonly Stack<GameObject> _free = new Stack<GameObject>();
        private readonly GameObject _prefab;

        public GameObjectPool(string name, GameObject prefab)
        {
            _prefab = prefab;
        }

        /// <summary>A freed instance, or a new one of the prefab; active.</summary>
        public GameObject Obtain()
        {
            GameObject go = _free.Count > 0 ? _free.Pop() : Object.Instantiate(_prefab);
            _owners[go] = this;
            go.SetActive(true);
            return go;
        }

        /// <summary>Back to the pool it came from, inactive.</summary>
        public static void Free(GameObject go)
        {
            go.SetActive(false);
            _owners[go]._free.Push(go);
        }
    }

    public static class Pools
    {
        /// <summary>Instances are made as they are asked for; the sizes are the pool's hints.</summary>
        public static GameObjectPool Create(string name, GameObject prefab, int initSize, int maxSize)
        {
            return new GameObjectPool(name, prefab);
        }
    }
}

namespace engine.utils
{
    public static class RateUtils
    {
        /// <summary>One of values, each picked with its weight in rates.</summary>
        public static int RateRandom(int[] rates, int[] values)
        {
            int total = 0;
            foreach (int rate in rates)
            {
                total += rate;
            }

            int pick = UnityEngine.Random.Range(0, total);
            for (int i = 0; i < rates.Length; i++)
            {
                pick -= rates[i];
                if (pick < 0)
                {
                    return values[i];
                }
            }

            return values[values.Length - 1];
        }
    }

    public static class Lang
    {
        /// <summary>"zh" for a Chinese system language, else that language's code; English when unknown.</summary>
        public static string GetLanguage()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.Chinese: return "zh";
                case SystemLanguage.French: return "fr";
                case SystemLanguage.German: return "de";
                case SystemLanguage.Japanese: return "ja";
                case SystemLanguage.Korean: return "ko";
                case SystemLanguage.Spanish: return "es";
                default: return "en";
            }
        }
    }

    /// <summary>Sound and music, silent while sound is off; the choice is kept in PlayerPrefs.</summary>
    public class Sounds
    {
        public static Sounds inst = new Sounds();
        private string _bgMusic;

        public bool IsOn => PlayerPrefs.GetInt("sound", 1) == 1;

        public NAudioClip GetFGUISound(string dir, string name)
        {
            return new NAudioClip {name = dir + "/" + name};
        }

        public void PlayOneShotSound(string dir, string name)
        {
            Play(dir + "/" + name);
        }

        public void PlayBgMusic(string dir, string name)
        {
            _bgMusic = dir + "/" + name;
            if (IsOn)
            {
                Console.WriteLine("[music] " + _bgMusic);
            }
        }

        internal void Play(string clip)
        {
            if (IsOn)
            {
                Console.WriteLine("[sound] " + clip);
            }
        }

        internal void SetOn(bool isOn)
        {
            PlayerPrefs.SetInt("sound", isOn ? 1 : 0);
            Console.WriteLine(isOn ? "[music] " + _bgMusic : "[music] stopped");
        }
    }

    /// <summary>Each click of the button turns sound off or on.</summary>
    public class FGUISoundSwitch
    {
        public FGUISoundSwitch(GButton button)
        {
            button.onClick.Add(context => Sounds.inst.SetOn(!Sounds.inst.IsOn));
        }
    }

    public static class ShareUtils
    {
        public static void Share(string text)
        {
            Console.WriteLine("[share] " + text);
        }
    }
}

namespace engine.Ad
{
    public static class AdManager
    {
        public static void ShowOwnerAdDialog(string key, Action onClose)
        {
            Console.WriteLine("[ad] owner ad dialog asked: " + key + "; no ad shown");
        }

        public static void ShowDialog(string key)
        {
            Console.WriteLine("[ad] ad dialog asked: " + key + "; no ad shown");
        }

        public static void CancelShowOwnerAdDialog()
        {
            Console.WriteLine("[ad] owner ad dialog cancelled");
        }
    }

    public static class AppConfig
    {
        public static void Ding()
        {
            Console.WriteLine("[app store] rating page asked");
        }

        public static void ShowAllApp()
        {
            Console.WriteLine("[app store] more games asked");
        }

        public static void LoginGameCenter()
        {
            GameCenterManager.GetInstance().Login();
        }
    }

    public class GameCenterManager
    {
        private static readonly GameCenterManager _instance = new GameCenterManager();

        public static GameCenterManager GetInstance()
        {
            return _instance;
        }

        public void Start()
        {
            Console.WriteLine("[game center] started");
        }

        public void Login()
        {
            Console.WriteLine("[game center] login asked; nobody signed in");
        }

        public void ShowLeaderboard(int score)
        {
            Console.WriteLine("[game center] leaderboard asked with score " + score + "; nobody signed in");
        }
    }
}
