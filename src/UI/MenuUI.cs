/*
 * Drives the menu screen's FairyGUI view. Start looks up named buttons, wires their clicks to
 * sharing, ranking and app calls, shows ad dialogs, starts menu music and game center login, and
 * sets the player's start position. While the menu screen is active, a press that misses every UI
 * element starts the game once. The flag that blocks repeats is cleared only by ShowUI, which
 * fades the view back in.
 */
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using Assets.Scripts.Game.Core;
using engine.Ad;
using engine.utils;

namespace Assets.Scripts.Game.UI
{
    public class MenuUI : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; if more than one instance awakens, the last one wins.
        /// </summary>
        public static MenuUI inst;

        [SerializeField()] private UIPanel _uiPanel;
        private GComponent _uiView;
        private GButton _moreGameBtn;
        private GButton _rankBtn;
        private GButton _shareBtn;
        private GButton _dingBtn;
        private GButton _soundBtn;
        /// <summary>
        /// Keeps Update from calling StartGame again on later presses before the menu is shown
        /// again.
        /// </summary>
        private bool _isClickStartGame;

        private void Awake()
        {
            MenuUI.inst = this;
            // Set in Awake so the click sound is configured before Start wires the buttons.
            UIConfig.buttonSound = Sounds.inst.GetFGUISound("UI", "btnclick");
        }

        void Start()
        {
            _uiView = _uiPanel.ui;
            _moreGameBtn = _uiView.GetChild("moreGameBtn").asButton;
            _moreGameBtn.onClick.Add(ClickMoreGameBtn);
            _rankBtn = _uiView.GetChild("rankBtn").asButton;
            _rankBtn.onClick.Add(ClickRankBtn);
            _shareBtn = _uiView.GetChild("shareBtn").asButton;
            _shareBtn.onClick.Add(ClickShareBtn);
            _dingBtn = _uiView.GetChild("dingBtn").asButton;
            _dingBtn.onClick.Add(ClickDingBtn);
            _soundBtn = _uiView.GetChild("soundBtn").asButton;
            var soundSwitch = new FGUISoundSwitch(_soundBtn);
            // The second dialog is requested only from the first dialog's callback.
            AdManager.ShowOwnerAdDialog("ad_rand_index", () =>
            {
                AdManager.ShowDialog("ad_rand_index_ad");
            });
            Sounds.inst.PlayBgMusic("UI", "Bg");
            GameCenterManager.GetInstance().Start();
            AppConfig.LoginGameCenter();
            Player.inst.InitStartGamePos();
        }

        void ClickDingBtn(EventContext context)
        {
            AppConfig.Ding();
        }

        void ClickShareBtn(EventContext context)
        {
            PlayerData.inst.ShareApp();
        }

        void ClickRankBtn(EventContext context)
        {
            PlayerData.inst.ShowRank();
        }

        void ClickMoreGameBtn(EventContext context)
        {
            AppConfig.ShowAllApp();
        }

        // Update is called once per frame
        void Update()
        {
            if (GameManagers.inst.IsMenuScreen())
            {
                if (Input.GetMouseButtonDown(0))
                {
                    // True when the press lands on a FairyGUI object, so tapping a menu button
                    // does not also start the game.
                    var isClickUI = Stage.isTouchOnUI;
                    if (LG.Debug)
                    {
                        Debug.Log("isClickUI:" + isClickUI);
                    }
                    if (!isClickUI && !_isClickStartGame)
                    {
                        this.StartGame();
                    }
                }
            }
        }

        public void HideUI()
        {
            _uiView.alpha = 1;
            // Visibility is turned off only after the 0.2 second fade ends, so the view stays
            // drawn while it fades.
            _uiView.TweenFade(0, 0.2f).OnComplete(() => { _uiView.visible = false; });
        }

        public void ShowUI()
        {
            // Alpha is zeroed before the view becomes visible so it does not flash at full
            // opacity.
            _uiView.alpha = 0;
            _uiView.visible = true;
            _uiView.TweenFade(1, 0.2f);
            _isClickStartGame = false;
        }

        void StartGame()
        {
            _isClickStartGame = true;
            this.HideUI();
            GameManagers.inst.StartGame();
            // Cancels the menu's pending owner ad dialog once play begins.
            AdManager.CancelShowOwnerAdDialog();
        }
    }
}
