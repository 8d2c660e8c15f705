// Stand-in for FairyGUI: views built from the game's view files, buttons, timers and fades, with only
// the members the game's scripts call. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback1(EventContext context);

    public delegate void TimerCallback(object param);

    public delegate void GTweenCallback();

    public class EventContext
    {
    }

    public class EventListener
    {
        private readonly List<EventCallback1> _callbacks = new List<EventCallback1>();

        public void Add(EventCallback1 callback)
        {
            _callbacks.Add(callback);
        }

        internal void Call()
        {
            foreach (EventCallback1 callback in _callbacks.ToArray())
            {
                callback(new EventContext());
            }
        }
    }

    public class NAudioClip
    {
        public string name;
    }

    public static class UIConfig
    {
        public static NAudioClip buttonSound;
    }

    public static class Stage
    {
        /// <summary>True while the current press is on a visible UI object; the host sets it.</summary>
        public static bool isTouchOnUI;
    }

    public class GObject
    {
        public string name;
        public float alpha = 1;
        public bool visible = true;
        public string text;
        public GComponent parent;

        public GButton asButton => this as GButton;
        public GComponent asCom => this as GComponent;

        /// <summary>Visible, with every view it is in.</summary>
        public bool onStage => visible && (parent == null || parent.onStage);

        public GTweener TweenFade(float endValue, float duration)
        {
            return new GTweener(this, endValue, duration);
        }
    }

    public class GButton : GObject
    {
        public readonly EventListener onClick = new EventListener();

        /// <summary>A press on the button: the click sound, then its listeners.</summary>
        public void Click()
        {
            if (UIConfig.buttonSound != null)
            {
                engine.utils.Sounds.inst.Play(UIConfig.buttonSound.name);
            }

            onClick.Call();
        }
    }

    public class GComponent : GObject
    {
        public readonly List<GObject> children = new List<GObject>();

        /// <summary>
        /// Built from the view file Resources/UI/NAME.txt, a child a line: "name" for a text,
        /// "name button" for a button, "name VIEW" for a view built from VIEW's file.
        /// </summary>
        public static GComponent Create(string view)
        {
            var component = new GComponent {name = view};
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "UI", view + ".txt");
            foreach (string line in File.ReadAllLines(file))
            {
                string[] words = line.Split(' ');
                GObject child = words.Length == 1 ? new GObject() :
                    words[1] == "button" ? new GButton() : Create(words[1]);
                child.name = words[0];
                child.parent = component;
                component.children.Add(child);
            }

            return component;
        }

        public GObject GetChild(string name)
        {
            return children.Find(child => child.name == name);
        }
    }

    public class UIPanel : MonoBehaviour
    {
        public string componentName;
        private GComponent _ui;

        public GComponent ui => _ui ?? (_ui = GComponent.Create(componentName));
    }

    /// <summary>A fade, run by the timers on real time.</summary>
    public class GTweener
    {
        private GTweenCallback _onComplete;

        internal GTweener(GObject target, float endValue, float duration)
        {
            float startValue = target.alpha;
            float time = 0;
            TimerCallback step = null;
            step = param =>
            {
                time += Time.unscaledDeltaTime;
                target.alpha = startValue + (endValue - startValue) * Math.Min(1, time / duration);
                if (time >= duration)
                {
                    Timers.inst.Remove(step);
                    _onComplete?.Invoke();
                }
            };
            Timers.inst.Add(0, 0, step);
        }

        public GTweener OnComplete(GTweenCallback callback)
        {
            _onComplete = callback;
            return this;
        }
    }

    public class Timers
    {
        public static Timers inst = new Timers();

        private class Item
        {
            public float interval;
            public int repeat;
            public float elapsed;
            public TimerCallback callback;
        }

        private readonly List<Item> _items = new List<Item>();

        /// <summary>Calls back every interval seconds, repeat times, or for ever when repeat is 0.</summary>
        public void Add(float interval, int repeat, TimerCallback callback)
        {
            _items.Add(new Item {interval = interval, repeat = repeat, callback = callback});
        }

        public void Remove(TimerCallback callback)
        {
            _items.RemoveAll(item => item.callback == callback);
        }

        /// <summary>Run by the frame loop.</summary>
        public void Update(float seconds)
        {
            foreach (Item item in _items.ToArray())
            {
                item.elapsed += seconds;
                if (!_items.Contains(item) || item.elapsed < item.interval)
                {
                    continue;
                }

                item.elapsed = 0;
                if (item.repeat > 0 && --item.repeat == 0)
                {
                    _items.Remove(item);
                }

                item.callback(null);
            }
        }
    }
}
