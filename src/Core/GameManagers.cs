/*
 * Runs one play session of a game in which a player travels up a vertical chain of rotating
 * circles. It first builds a queue of circle descriptions: named entries with fixed sprites, each
 * preceded by random small filler circles, then a run of "out" entries. It turns those
 * descriptions into pooled circle objects, one per frame, each touching and sitting above the
 * previous one. Circles that scroll below the camera are recycled, and each one raises a counter
 * of circles still owed, so the chain stays near 21 circles. Speeds come from a per-sprite table
 * plus a bonus that grows with every description built. The start, replay, revive, game-over and
 * return-to-menu flows drive the player, camera, UI and the two state fields that gate recycling.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Game.UI;
using DG.Tweening;
using engine.pools;
using FairyGUI;
using UnityEngine;
using UnityEngine.U2D;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Game.Core
{
    /// <summary>
    /// Scene component exposed through the static inst set in Awake. The circle pool is only built
    /// in Start, so nothing that creates circles may run before Start.
    /// </summary>
    public class GameManagers : MonoBehaviour
    {
        public static GameManagers inst;
        /// <summary>
        /// Atlas that circle, cloud and star sprites are read from, through the GetSprite cache.
        /// </summary>
        [SerializeField] private SpriteAtlas _spriteAltas;

        /// <summary>
        /// Pool of circle objects, built in Start from the CircleGroundLine prefab.
        /// CreateCircleGroundLine is the only method here that takes from it.
        /// </summary>
        private GameObjectPool _circleGroundPool;
        private Transform _transform;
        /// <summary>
        /// Becomes Run only through SwitchMainToRun and leaves Run in GameOver or GoHome.
        /// ProcessCircleAndFood rotates and recycles circles only while it is Run.
        /// </summary>
        [SerializeField] private GameState _gameState;
        private ScreenState _screenState;
        private Camera _mainCamera;


        /// <summary>
        /// Parent of every circle and food object. Hiding it on game over, and showing it on start,
        /// replay and revive, hides or shows the whole chain at once.
        /// </summary>
        public Transform _circleAndFoodTransform;

        /// <summary>
        /// Live circles in creation order. Each new circle is placed above the last, so index 0 is
        /// the lowest, and CreateMoreCircle builds off the final entry, so the list must not be
        /// empty when it runs.
        /// </summary>
        [SerializeField] private List<CircleGroundLine> _circleList = new List<CircleGroundLine>();

        private string[] _circleNameMaps =
            {"160", "200", "240", "280", "320", "360", "400", "440", "480", "520", "560", "600"};

        /// <summary>
        /// Filler circle names used between named entries in the queue. Every name here and in
        /// _min2CircleNameMaps is also a key of _speedMaps, which GetSpeedMap requires.
        /// </summary>
        private string[] _minCircleNameMaps = {"160", "200", "240", "280"};
        /// <summary>
        /// Smaller name set, used for the fillers before each out entry and for random circles once
        /// the queue runs out.
        /// </summary>
        private string[] _min2CircleNameMaps = {"160", "200", "240"};

        /// <summary>
        /// Circles still owed to the chain. It is set to 20 when a session starts, goes up by one
        /// per recycled circle and down by one per created circle. Update keeps calling
        /// CreateMoreCircle while it is above zero, even when the game is not running.
        /// </summary>
        public int _watiCreateCircleCnt;
        /// <summary>
        /// Time gathered toward the next 0.1 second recycling check.
        /// </summary>
        private float _checkFreeTime;
        private string[] _xqNames = {"水星", "金星", "地球", "火星", "谷神星", "木星", "土星", "天王星", "海王星", "冥王星"};
        private string[] _yunNames = {"yun"};
        private string[] _yun2Names = {"yun", "yun5"};
        private string[] _yun3Names = {"yun"};
        /// <summary>
        /// Cloud names for random circles built after the queue is used up.
        /// </summary>
        private string[] _endYunNames = {"yun", "yun1", "yun2", "yun3", "yun4", "yun5"};
        /// <summary>
        /// One name is drawn from this set per entry in the last random stretch of the queue.
        /// </summary>
        private string[] _yun4Names = {"out0", "out1", "out2", "out3", "out4","out5","out6","out7","out8", "out9","out10","out11","out12"};

        /// <summary>
        /// Sprites already fetched from the atlas, keyed by sprite name.
        /// </summary>
        private Dictionary<string, Sprite> _cacheSpriteMap = new Dictionary<string, Sprite>();

        /// <summary>
        /// Descriptions queued by InitAllCircleList and consumed in order at index
        /// _lastCreateCircleIndex. Entries stay in the list after they are used.
        /// </summary>
        private List<CircleData> _allCircleDataList = new List<CircleData>();

        /// <summary>
        /// Base speed per circle sprite name, falling by 10 per step from 230 for "160" to 120 for
        /// "600".
        /// </summary>
        private Dictionary<string, float> _speedMaps = new Dictionary<string, float>
        {
            {"160", 230},
            {"200", 220},
            {"240", 210},
            {"280", 200},
            {"320", 190},
            {"360", 180},
            {"400", 170},
            {"440", 160},
            {"480", 150},
            {"520", 140},
            {"560", 130},
            {"600", 120},
        };

        /// <summary>
        /// Bonus added to every speed. It grows by 0.1 on each GetSpeedMap call, stops at 55, and
        /// goes back to 0 in ClearAllCirlceAndFood.
        /// </summary>
        public float _speedTotal;

        /// <summary>
        /// Display text for a star key when the language is zh. Its keys match those of _enLangMap.
        /// </summary>
        private Dictionary<string, string> _zhLangMap = new Dictionary<string, string>
        {
            {"水星", "水星"},
            {"金星", "金星"},
            {"地球", "地球"},
            {"火星", "火星"},
            {"谷神星", "谷神星"},
            {"木星", "木星"},
            {"土星", "土星"},
            {"天王星", "天王星"},
            {"海王星", "海王星"},
            {"冥王星", "冥王星"},
        };

        /// <summary>
        /// Display text for a star key in every language other than zh.
        /// </summary>
        private Dictionary<string, string> _enLangMap = new Dictionary<string, string>
        {
            {"水星", "Mercury"},
            {"金星", "Venus"},
            {"地球", "Earth"},
            {"火星", "Mars"},
            {"谷神星", "Ceres"},
            {"木星", "Jupiter"},
            {"土星", "Saturn"},
            {"天王星", "Uranus"},
            {"海王星", "Neptune"},
            {"冥王星", "Pluto"},
        };

        /// <summary>
        /// Index of the next queue entry to turn into a circle. It advances only when a circle is
        /// actually created.
        /// </summary>
        public int _lastCreateCircleIndex;

        /// <summary>
        /// World position of the first circle of each session.
        /// </summary>
        public Vector2 _firstCirclePos;

        /// <summary>
        /// Sets inst before any Start runs, and begins on the menu screen with no game state.
        /// </summary>
        void Awake()
        {
            inst = this;
            _transform = transform;
            _mainCamera = Camera.main;
            _gameState = GameState.None;
            _screenState = ScreenState.Menu;
        }

        void Start()
        {
            // The pool loads its prefab from Resources at Prefabs/CircleGroundLine.
            _circleGroundPool = new GameObjectPool("P_circleGround",
                Resources.Load<GameObject>("Prefabs/CircleGroundLine"));
        }

        public bool IsMenuScreen()
        {
            return _screenState == ScreenState.Menu;
        }

        public bool IsMainScreen()
        {
            return _screenState == ScreenState.Main;
        }

        ///开始创建星球及对应环绕的云
        private void StartCreateCircle()
        {
            //第一个水星要固定初始化
            CreateFirstCircleMap();
            // Twenty more circles are owed after the fixed first one. Update then builds them one
            // per frame, as long as each placement passes the view check in CreateMoreCircle.
            _watiCreateCircleCnt = 20;
        }


        /// <summary>
        /// Order matters here. ClearAllCirlceAndFood empties _circleList and zeroes the queue index
        /// and speed bonus. StartCoroutine runs InitAllCircleList at once up to its first yield, so
        /// the first entries are queued before StartCreateCircle reads index 0, and
        /// GetCircleByList(0) then finds the circle it made. The state is not set to Run here.
        /// </summary>
        public void StartGame()
        {
            BgManager.inst.RestMoveBg();
            ClearAllCirlceAndFood();
            StartCoroutine(InitAllCircleList());
            MainUI.inst.ClearScoreAndPow();

            _circleAndFoodTransform.gameObject.SetActive(true);
            MenuStartBg.inst.StartGame();
            StartCreateCircle();
            Player.inst.ClearData();
            Player.inst.MoveFirstTarget(GetCircleByList(0));
            Time.timeScale = 1;
            MainUI.inst.ShowUI();
        }

        /// <summary>
        /// The only place that sets Run. Revive and replay call it after 0.3 seconds through
        /// Timers.
        /// </summary>
        public void SwitchMainToRun()
        {
            _gameState = GameState.Run;
            _screenState = ScreenState.Main;
        }

        private IEnumerator StartGameMoveTargetFirst()
        {
            CircleGroundLine cg = _circleList[0];
            Vector3 targetPos = cg.GetCenterPoint();
            while (true)
            {
                Vector3 playPos = Player.inst._transform.position;

                if (playPos.y < targetPos.y)
                {
                    Vector3 movedPos = Vector3.MoveTowards(playPos, targetPos, 0.1f);
                    Player.inst._transform.position = movedPos;

                    Vector3 cmpos = _mainCamera.transform.position;
                    playPos.x = cmpos.x;
                    playPos.z = cmpos.z;
                    _mainCamera.transform.position = Vector3.MoveTowards(cmpos, playPos, 0.1f);
                }
                else
                {
                    break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Throws when idx is outside the list. Index 0 is the lowest live circle.
        /// </summary>
        public CircleGroundLine GetCircleByList(int idx)
        {
            return _circleList[idx];
        }

        public int CircleCount => _circleList.Count;

        private string GetRandCircleNameMapsSpriteName()
        {
            return _circleNameMaps[Random.Range(0, _circleNameMaps.Length)];
        }

        private string GetRandMinCircleSpriteName()
        {
            return _minCircleNameMaps[Random.Range(0, _minCircleNameMaps.Length)];
        }

        private string GetRandMin2CircleSpriteName()
        {
            return _min2CircleNameMaps[Random.Range(0, _min2CircleNameMaps.Length)];
        }

        private void ProcessCircleAndFood()
        {
            if (IsRun())
            {
                // Leftover time is kept by subtracting 0.1 rather than zeroing, so checks average
                // ten per second. Still, at most one check runs per frame, however long the frame
                // was.
                _checkFreeTime += Time.deltaTime;
                if (_checkFreeTime >= .1f)
                {
                    _checkFreeTime -= .1f;
                    //需要从下向上，因为column 逆流直接free了
                    for (int i = _circleList.Count - 1; i >= 0; i--)
                    {
                        CircleGroundLine column = _circleList[i];
                        // In viewport y, 0 is the bottom of the screen and 1 the top. Circles
                        // between 0.3 screen heights below the bottom and 1.5 keep rotating, lower
                        // ones are recycled, and higher ones are left untouched.
                        Vector2 target = _mainCamera.WorldToViewportPoint(column.GetCenterPoint());
                        if (target.y >= -0.3 && target.y <= 1.5f)
                        {
                            //旋转
                            column.RunRotate();
                        }
                        //回收
                        else if (target.y <= -0.3f)
                        {
                            // Food in the powered state is left alone when its circle is recycled.
                            if (column._food != null && !column._food._isPow)
                            {
                                column._food.Free();
                            }

                            column.Free();

                            // Removing at i is safe because the loop walks backward, so the
                            // indices still to be visited do not shift.
                            _circleList.RemoveAt(i);

                            // Each recycled circle owes one replacement at the top of the chain.
                            _watiCreateCircleCnt += 1;
                        }
                    }
                }
            }

            // This sits outside the IsRun check, so owed circles keep being built on the menu and
            // game-over screens too, at most one per frame.
            if (_watiCreateCircleCnt > 0)
            {
                CreateMoreCircle();
            }
        }

        void Update()
        {
            ProcessCircleAndFood();

            if (Input.GetKeyDown(KeyCode.E))
            {
            }
            else if (Input.GetKeyDown(KeyCode.B))
            {
                // Debug key B logs the viewport x of the outer side edge of the circle at index 1,
                // the same edge CreateMoreCircle tests. It needs at least two live circles.
                CircleGroundLine t_f = _circleList[1];
                Vector2 c_pos = t_f.GetCenterPoint();
                if (c_pos.x > 0)
                {
                    c_pos.x += t_f.Radius;
                }
                else
                {
                    c_pos.x -= t_f.Radius;
                }

                Debug.Log(_mainCamera.WorldToViewportPoint(c_pos).x);
            }
        }

        private Sprite GetRandYun()
        {
            string name = _yunNames[Random.Range(0, _yunNames.Length)];
            return _spriteAltas.GetSprite(name);
        }

        private string GetEndRandYunSpriteName()
        {
            return _endYunNames[Random.Range(0, _endYunNames.Length)];
        }

        private string GetRandYunSpriteName()
        {
            return _yunNames[Random.Range(0, _yunNames.Length)];
        }

        private string GetRandYun4SpriteName()
        {
            return _yun4Names[Random.Range(0, _yun4Names.Length)];
        }

        //根据行星去找云，行星小找有圆圈的云
        private string GetRandYun2SpriteName()
        {
            return _yun2Names[Random.Range(0, _yun2Names.Length)];
        }

        private Sprite GetSprite(string name)
        {
            //去缓存里找Sprite,不存在从图集获取加入缓存
            Sprite sprite;
            // Each name goes to the atlas only on its first request; later calls return the cached
            // sprite.
            if (!_cacheSpriteMap.TryGetValue(name, out sprite))
            {
                sprite = _spriteAltas.GetSprite(name);
                //加入缓存
                _cacheSpriteMap[name] = sprite;
            }

            return sprite;
        }

        private void AddQueueCircle(CircleData cd)
        {
            // Appends to the queue, so the order of calls is the order in which circles appear.
            _allCircleDataList.Add(cd);
        }

        private string GetStarName(string text)
        {
            // Empty or null text is returned unchanged, so filler entries get no label. Any other
            // text must be a key of the map for the current language, or the lookup throws
            // KeyNotFoundException. The language is also logged on every call.
            if (!string.IsNullOrEmpty(text))
            {
                string lang = engine.utils.Lang.GetLanguage();
                Debug.Log("lang:" + lang);
                if (lang == "zh")
                {
                    return _zhLangMap[text];
                }
                else
                {
                    return _enLangMap[text];
                }
            }

            return text;
        }

        private CircleData AddQueueCircle(string cirlceSpriteName, string viewSpriteName, string text = "",
            float textOffsetY = 0f,
            string otherBgSpriteName = null)
        {
            // Fills a pooled description and queues it. The radius is half the width of the
            // unscaled circle sprite's bounds; any scale the caller sets afterward on the returned
            // object does not change it.
            CircleData cd = CircleData.Obtain();
            cd.circleSprite = GetSprite(cirlceSpriteName);
            cd.viewSprite = GetSprite(viewSpriteName);
            cd.textOffsetY = textOffsetY;
            cd.text = GetStarName(text);
            cd.radius = cd.circleSprite.bounds.size.x / 2;
            if (!string.IsNullOrEmpty(otherBgSpriteName))
            {
                cd.otherBgSprite = GetSprite(otherBgSpriteName);
            }

            AddQueueCircle(cd);
            //设置速度
            cd.speed = GetSpeedMap(cirlceSpriteName);
            return cd;
        }

        /// <summary>
        /// Example: the first call of a session for "400" raises the bonus to 0.1 and returns
        /// 170.1. After about 550 calls the bonus sits at 55, so "400" gives 225 and "160" gives
        /// 285. The bonus grows when a description is built, not when its circle appears, so queue
        /// building at start already raises it.
        /// </summary>
        private float GetSpeedMap(string cirlceSpriteName)
        {
            float speedPlus = _speedMaps[cirlceSpriteName];
            _speedTotal += .1f;
            if (_speedTotal >= 55)
            {
                _speedTotal = 55;
            }

            speedPlus += _speedTotal;
            return speedPlus;
        }

        /// <summary>
        /// Builds the session's queue. It holds the first named entry at 2x scale, then for each
        /// further named entry a block of fillers at 0.5 to 0.8 scale before it, larger clouds
        /// after the last one, then out0 to out12, each after tiny fillers showing the same sprite,
        /// and finally 10 to 19 random out fillers. Yields spread the work over frames.
        /// </summary>
        private IEnumerator InitAllCircleList()
        {
            _allCircleDataList.Clear();

            AddQueueCircle("400", "水星", "水星", -1.3f).scale = Vector3.one * 2;
            // Int Random.Range excludes its upper bound and is redrawn on every loop test, so this
            // block adds 6 to 8 fillers, not uniformly.
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYunSpriteName()).scale =
                    Vector3.one * Random.Range(.5f, .8f);
            }

            // An entry with a fixed sprite and no text. It is still queued before the first yield,
            // so it is ready when StartGame runs.
            AddQueueCircle("320", "wei");
            yield return null;
            for (int i = 0; i < Random.Range(8, 10); i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYunSpriteName()).scale =
                    Vector3.one * Random.Range(.5f, .8f);
            }

            AddQueueCircle("360", "金星", "金星", -1.1f);
            yield return null;
            for (int i = 0; i < Random.Range(8, 10); i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYunSpriteName()).scale =
                    Vector3.one * Random.Range(.5f, .8f);
            }

            AddQueueCircle("400", "地球", "地球", -1.1f);
            yield return null;
            for (int i = 0; i < 6; i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYunSpriteName()).scale =
                    Vector3.one * Random.Range(.5f, .8f);
            }

            AddQueueCircle("360", "火星", "火星", -1.3f).scale = Vector3.one * .6f;
            yield return null;
            for (int i = 0; i < 7; i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYunSpriteName()).scale =
                    Vector3.one * Random.Range(.5f, .8f);
            }

            AddQueueCircle("280", "谷神星", "谷神星", -.8f);
            yield return null;
            for (int i = 0; i < 7; i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYunSpriteName()).scale =
                    Vector3.one * Random.Range(.5f, .8f);
            }

            AddQueueCircle("400", "木星", "木星", -1.5f);
            yield return null;
            for (int i = 0; i < 8; i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYunSpriteName()).scale =
                    Vector3.one * Random.Range(.5f, .8f);
            }

            AddQueueCircle("600", "土星", "土星", -2.2f);
            yield return null;
            for (int i = 0; i < 8; i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYunSpriteName()).scale =
                    Vector3.one * Random.Range(.5f, .8f);
            }

            AddQueueCircle("600", "天王星", "天王星", -2.2f);
            yield return null;
            for (int i = 0; i < 5; i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYunSpriteName()).scale =
                    Vector3.one * Random.Range(.5f, .8f);
            }

            AddQueueCircle("600", "海王星", "海王星", -2.2f);
            yield return null;
            for (int i = 0; i < 8; i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYunSpriteName()).scale =
                    Vector3.one * Random.Range(.5f, .8f);
            }

            AddQueueCircle("600", "冥王星", "冥王星", -1.9f);
            // After the last named entry come 2 to 4 clouds from _yun2Names, scaled 0.8 to 1.5.
            for (int i = 0; i < Random.Range(2, 5); i++)
            {
                var yun = AddQueueCircle(GetRandMinCircleSpriteName(), GetRandYun2SpriteName());
                yun.scale = Vector3.one * Random.Range(.8f, 1.5f);
            }

            yield return null;


            for (int i = 0; i < Random.Range(5, 8); i++)
            {
                AddQueueCircle(GetRandMinCircleSpriteName(), "out0").scale =
                    Vector3.one * Random.Range(.1f, .3f);
            }

            // From here on, each out entry uses a fixed larger circle. The fillers before it use
            // the same out sprite at 0.1 to 0.15 scale, or 0.1 to 0.3 for out0.
            AddQueueCircle("440", "out0").scale = Vector3.one * 1.5f;
            yield return null;
            for (int i = 0; i < 8; i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out1").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("600", "out1").scale = Vector3.one * .9f;
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out2").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("600", "out2");
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out3").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("600", "out3");
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out4").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("520", "out4");
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out5").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("520", "out5");
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out6").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("520", "out6");
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out7").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("520", "out7");
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out8").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("520", "out8");
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out9").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("520", "out9");
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out10").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("520", "out10");
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out11").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("520", "out11");
            yield return null;
            for (int i = 0; i < Random.Range(6, 9); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), "out12").scale =
                    Vector3.one * Random.Range(.1f, .15f);
            }

            AddQueueCircle("520", "out12");
            yield return null;
            // Last part of the queue. Once CreateMoreCircle passes its end, GetRandCircleData
            // supplies circles for the rest of the session.
            for (int i = 0; i < Random.Range(10, 20); i++)
            {
                AddQueueCircle(GetRandMin2CircleSpriteName(), GetRandYun4SpriteName()).scale =
                    Vector3.one * Random.Range(.2f, .3f);
            }
        }

        private void CreateFirstCircleMap()
        {
            // Runs only on an empty list, which ClearAllCirlceAndFood ensures. This circle is
            // placed at _firstCirclePos without tangent placement, view check or food.
            if (_circleList.Count == 0)
            {
                var circle = CreateCircleGroundLine();
                // The index is 0 after a clear, so this reads the first queued entry.
                CircleData data = _allCircleDataList[_lastCreateCircleIndex];
                circle.SetCircleSprite(data.circleSprite);
                circle.SetCirclePos(_firstCirclePos);
                circle.name = "cg0";
                circle._idx = 0;
                circle.SetViewSprite(data.viewSprite, data.scale, data.text, data.textOffsetY, data.otherBgSprite);
                circle._speed = data.speed;
                circle.StartAutoRunRoate();
                _circleList.Add(circle);
                // The description goes back to its pool once copied into the circle. The index
                // moves on so CreateMoreCircle starts at the next entry.
                data.Free();
                _lastCreateCircleIndex++;
            }
        }


        /// <summary>
        /// Linear search by reference. It returns 0 both for the lowest circle and for a circle
        /// that is not in the list.
        /// </summary>
        public int GetCircleIndex(CircleGroundLine cg)
        {
            int idx = 0;
            for (int i = 0; i < _circleList.Count; i++)
            {
                CircleGroundLine t_c = _circleList[i];
                if (t_c == cg)
                {
                    idx = i;
                    break;
                }
            }

            return idx;
        }

        /// <summary>
        /// Returns null past the end of the queue, which tells CreateMoreCircle to switch to random
        /// data.
        /// </summary>
        private CircleData GetNextInitCircleData(int idx)
        {
            CircleData data = null;
            if (idx < _allCircleDataList.Count)
            {
                data = _allCircleDataList[idx];
            }
            return data;
        }

        private CircleData GetRandCircleData()
        {
            //随机星球
            CircleData cd = CircleData.Obtain();
            // Random circles use the smallest names and any end cloud, and get no scale or text
            // here. The GetSpeedMap call still raises the speed bonus, even if the caller later
            // discards this data.
            string cirlceSpriteName = GetRandMin2CircleSpriteName();

            cd.circleSprite = GetSprite(cirlceSpriteName);
            cd.viewSprite = GetSprite(GetEndRandYunSpriteName());
            cd.radius = cd.circleSprite.bounds.size.x / 2;
            cd.speed = GetSpeedMap(cirlceSpriteName);
            return cd;
        }

        private void CreateMoreCircle()
        {
            // Builds at most one circle per call, on top of the last live circle.
            CircleData circleData = GetNextInitCircleData(_lastCreateCircleIndex);
            bool isRandCircleData = false;

            if (circleData == null)
            {
                isRandCircleData = true;
                circleData = GetRandCircleData();
            }

            int idx = _circleList.Count;
            // Needs at least one live circle; CreateFirstCircleMap supplies it at session start.
            CircleGroundLine prex = _circleList[idx - 1];
            float circleRadius = prex.Radius;
            Vector2 center = prex.GetCenterPoint();

            //计算创建点
            //1.获取前一个星球的中心点，前一个的 半径
            //需要前一个半径，朝下的位置，才好初始化当前的位置,不然就会创建的创建不慎现实的地方，就会把前一个给free掉，导致小球在原地不动
            Vector2 pos; //计算后的位置
            Vector2 target; //创建位置
            float curCircleRadius = circleData.radius;

            bool checkView = false;
            // The direction leans at most 0.7 sideways per 1 up before normalizing, so the new
            // circle always sits above the previous one.
            float randx = Random.Range(-.7f, .7f);
            Vector2 dir = new Vector2(randx, 1).normalized;

            // The centers are the sum of the two radii apart, so the circles touch. Example: a
            // previous center (0, 0) with radius 2 and a new radius of 1.5 give (0, 3.5) for randx
            // 0. For randx 0.7 the direction is (0.573, 0.819), giving a center near (2.0, 2.87).
            pos = center + dir * (circleRadius + curCircleRadius);
            target = pos;

            // The test point moves one more radius away from world x = 0. So it is the new
            // circle's outer edge that must fall between 0.06 and 0.94 of the viewport width.
            if (pos.x > 0)
            {
                target.x = target.x + curCircleRadius;
            }
            else
            {
                target.x = target.x - curCircleRadius;
            }

            Vector2 t_v = _mainCamera.WorldToViewportPoint(target);
            if (t_v.x >= 0.06 && t_v.x <= 0.94)
            {
                checkView = true;
            }
            else if (LG.Debug)
            {
                Debug.Log("出界..");
            }

            // On failure nothing is created and neither counter moves, so the same queue entry is
            // retried next frame with a new random direction. Random data is handed back with Put
            // instead.
            if (checkView)
            {
                CircleGroundLine column = CreateCircleGroundLine();
                // The queue index doubles as the circle's id, and food placed on the circle copies
                // the same value.
                column._idx = _lastCreateCircleIndex;

                _circleList.Add(column);
                column._speed = circleData.speed;
                column.SetCircleSprite(circleData.circleSprite);
                column.SetCirclePos(pos);
                column.SetViewSprite(circleData.viewSprite, circleData.scale, circleData.text, circleData.textOffsetY,
                    circleData.otherBgSprite);
                // Food is placed after SetCirclePos because it reads the circle's center.
                RandCreateFood(column);
                column.StartAutoRunRoate();
                _lastCreateCircleIndex++;
                _watiCreateCircleCnt--;
                ///回收
                circleData.Free();
            }
            else if (isRandCircleData)
            {
                CircleData.Put(circleData);
            }
        }


        /// <summary>
        /// Passed with foodRates to RateUtils.RateRandom. A result of 0 means no food; 1 to 4
        /// choose where the food sits on the circle.
        /// </summary>
        private int[] foodRateVal = {0, 1, 2, 3, 4};
        private int[] foodRates = {50, 10, 15, 10, 15};

        /// <summary>
        /// Pools created on first use by ShowCombo, Show_Score and CreateFood.
        /// </summary>
        private GameObjectPool _comboPool;
        private GameObjectPool _showScorePool;
        private GameObjectPool _foodPool;


        private void RandCreateFood(CircleGroundLine atCircle)
        {
            int rate = engine.utils.RateUtils.RateRandom(this.foodRates, this.foodRateVal);
            if (rate > 0)
            {
                float fRaidus = atCircle.Radius;
                Vector3 c_center = atCircle.GetCenterPoint();
                Food feed = CreateFood();
                // Food and circle point to each other, which lets recycling and clearing free the
                // food together with its circle.
                feed._idx = atCircle._idx;
                feed._circleGroundLine = atCircle;
                atCircle._food = feed;
                // Food sits level with the circle center, just outside or just inside its right or
                // left edge. Example: with center x 0, circle radius 2 and food radius 0.3,
                // results 1 to 4 give x = 2.3, 1.7, -2.3 and -1.7.
                if (rate == 1)
                {
                    c_center.x = c_center.x + fRaidus + feed.Radius;
                }
                else if (rate == 2)
                {
                    c_center.x = c_center.x + fRaidus - feed.Radius;
                }
                else if (rate == 3)
                {
                    c_center.x = c_center.x - fRaidus - feed.Radius;
                }
                else if (rate == 4)
                {
                    c_center.x = c_center.x - fRaidus + feed.Radius;
                }

                feed._transform.position = c_center;
            }
        }

        public GameState gameState
        {
            get { return _gameState; }
        }

        public void ShowCombo(int comboCnt, Vector3 atPos)
        {
            if (_comboPool == null)
            {
                _comboPool = Pools.Create("p_comboPool", Resources.Load<GameObject>("Prefabs/Combo"), 50, 200);
            }

            var go = _comboPool.Obtain();
            // Converting to Vector2 drops z, so the combo appears at z 0.
            Vector2 pos = atPos;
            go.transform.position = pos;
            Combo combo = go.GetComponent<Combo>();
            combo.SetCombo(comboCnt);

            // The count is also stored in PlayerData, where GameOver reads it back.
            PlayerData.inst.SetComboCnt(comboCnt);
        }

        public void Show_Score(int comboCnt, Vector2 atPos)
        {
            if (_showScorePool == null)
            {
                _showScorePool =
                    Pools.Create("p_showScore", Resources.Load<GameObject>("Prefabs/ShowScore"), 50, 200);
            }

            var go = _showScorePool.Obtain();
            ShowScore scoreItem = go.GetComponent<ShowScore>();
            scoreItem.Show(comboCnt, atPos);
        }

        public Food CreateFood()
        {
            if (_foodPool == null)
            {
                _foodPool = Pools.Create("p_food", Resources.Load<GameObject>("Prefabs/Food"),
                    50, 200);
            }

            var go = _foodPool.Obtain();
            Food food = go.GetComponent<Food>();
            // Each reused food object is reset here: parent, rotation, free and powered flags,
            // circle link and collider. The caller sets its position.
            food._transform.parent = _circleAndFoodTransform;
            food.StartAutoRunRoate();
            food._isFree = false;
            food._circleGroundLine = null;
            food._isPow = false;
            food._collider.enabled = true;
            return food;
        }

        public bool IsRun()
        {
            return _gameState == GameState.Run;
        }

        public void GameOver()
        {
            engine.utils.Sounds.inst.PlayOneShotSound("UI", "mazejump_failed");
            _gameState = GameState.GameOver;

            // Score and combo are read before Player.Death and saved as best values.
            int score = PlayerData.inst.GetScore();
            int comboCnt = PlayerData.inst.GetComboCnt();

            PlayerData.inst.SetMaxScoreAndCombo(score, comboCnt);

            Player.inst.Death();
            // Runs once after 0.4 seconds to hide the chain and show the game-over dialog. The
            // state is already GameOver, so recycling has stopped in the meantime.
            Timers.inst.Add(.4f, 1, delegate
            {
                _circleAndFoodTransform.gameObject.SetActive(false);
                MainUI.inst.ShowGameOverDialog();
            });
        }

        /// <summary>
        /// Returns to the menu without clearing circles; the next StartGame clears them.
        /// </summary>
        public void GoHome()
        {
            Time.timeScale = 1;
            MenuUI.inst.ShowUI();
            Player.inst.InitStartGamePos();
            MenuStartBg.inst.Home();
            _screenState = ScreenState.Menu;
            _gameState = GameState.None;
        }

        public void OnApplicationPause(bool pause)
        {
            // Unity calls this on pause and resume. The dialog appears only on pause, and only
            // while running.
            if (pause && IsRun())
            {
                MainUI.inst.ShowPauseDialog();
            }
        }

        private void ClearAllCirlceAndFood()
        {
            // Resets everything a session depends on: the speed bonus, the owed count and the
            // queue index. It then frees every live circle and its food, powered food included.
            _speedTotal = 0f;

            _watiCreateCircleCnt = 0;
            _lastCreateCircleIndex = 0;
            for (int i = 0; i < _circleList.Count; i++)
            {
                CircleGroundLine circle = _circleList[i];
                if (circle != null)
                {
                    if (circle._food != null)
                    {
                        circle._food.Free();
                    }

                    circle.Free();
                }
            }

            _circleList.Clear();
        }


        ///复活
        public void FH_Play()
        {
            // Uses up one revive, then re-enables every circle collider so the chain can be landed
            // on again.
            PlayerData.inst.SubFHCnt();
            SetCircleListColliderTrue();

            ///死的地方
            CircleGroundLine atCircle = Player.inst.GetDeathAtCircle();
            // Falls back to the lowest live circle when no death circle is recorded.
            if (atCircle == null)
            {
                atCircle = GetCircleByList(0);
            }

            Player.inst.ClearData();
            Player.inst.StartMoveCamera();
            MainUI.inst.ShowUI();
            Time.timeScale = 1;
            _circleAndFoodTransform.gameObject.SetActive(true);
            Player.inst.InitPlayerCircelGroundInside(atCircle);
            Player.inst._transform.gameObject.SetActive(true);

            ///更新镜头
            Vector3 cg_pos = atCircle.GetCenterPoint();
            Vector3 cm_pos = _mainCamera.transform.position;
            // Only the camera's y moves, to the circle center; x and z stay as they are.
            cm_pos.y = cg_pos.y;
            _mainCamera.transform.position = cm_pos;
            //更新镜头大小
            _mainCamera.orthographicSize = GetInitCameraOrthoSize();

            // The state stays GameOver for 0.3 seconds, so nothing rotates or recycles while the
            // player is being placed. SwitchMainToRun then resumes both.
            Timers.inst.Add(.3f, 1, (object e) => { SwitchMainToRun(); });
        }

        private void SetCircleListColliderTrue()
        {
            for (int i = 0; i < _circleList.Count; i++)
            {
                CircleGroundLine circle = _circleList[i];
                if (!circle._collider.enabled)
                {
                    circle._collider.enabled = true;
                }
            }
        }

        public void Replay()
        {
            BgManager.inst.RestMoveBg();

            Player.inst.ClearData();
            MainUI.inst.ClearScoreAndPow();
            MainUI.inst.ShowUI();
            Time.timeScale = 1;
            // Same order as StartGame: clear, queue up to the first yield, then build the first
            // circle, so that GetCircleByList(0) below exists.
            ClearAllCirlceAndFood();
            StartCoroutine(InitAllCircleList());
            StartCreateCircle();
            _circleAndFoodTransform.gameObject.SetActive(true);

            CircleGroundLine t_cg = GetCircleByList(0);
            Player.inst.InitPlayerCircelGroundInside(t_cg);
            Player.inst._transform.gameObject.SetActive(true);

            ///更新镜头
            Vector3 cg_pos = t_cg.GetCenterPoint();
            Vector3 cm_pos = _mainCamera.transform.position;
            // Unlike revive, the camera sits one radius above the first circle's center.
            cm_pos.y = cg_pos.y + t_cg.Radius;
            _mainCamera.transform.position = cm_pos;
            //更新镜头大小
            _mainCamera.orthographicSize = GetInitCameraOrthoSize();

            Timers.inst.Add(.3f, 1, (object e) => { SwitchMainToRun(); });
        }

        public float GetInitCameraOrthoSize()
        {
            float init_ortho = 0;
            float showWidth = 480f;
            float showHeight = 800f;
            float size = 6f; //正常
            Camera camera = _mainCamera;

            // The design aspect is 480 / 800 = 0.6. Screens wider than that keep size 6. Narrower
            // ones scale it by 0.6 / aspect, which keeps the visible half width at 3.6. Example:
            // 1080 x 2340 has an aspect of about 0.4615 and gets a size of about 7.8.
            float mScale = showWidth / showHeight;
            float cScale =
                Screen.width * 1.0f / Screen.height;
            // The fallback camera only feeds the debug log; the returned size depends on screen
            // size alone.
            if (camera == null)
            {
                camera = GetComponent<Camera>();
            }

            if (cScale > mScale) //如果屏幕大小与设计大小的高宽比不同时进行放大
            {
                init_ortho = size;
            }
            else //高宽比较大时
            {
                init_ortho = size * mScale / cScale; //自动改变摄像机大小
            }

            if (LG.Debug)
                Debug.Log(gameObject.name + " orthographicSize=" + camera.orthographicSize);
            return init_ortho;
        }

        private CircleGroundLine CreateCircleGroundLine()
        {
            var go = _circleGroundPool.Obtain();
            CircleGroundLine column = go.GetComponent<CircleGroundLine>();
            // Parked at (100, 100, 100) until the caller positions it. The free flag, food link
            // and collider are reset for reuse.
            column._transform.position = Vector3.one * 100;
            column._transform.parent = _circleAndFoodTransform;
            column._isFree = false;
            column._food = null;
            column.SetColliderEnable(true);
            return column;
        }
    }
}
