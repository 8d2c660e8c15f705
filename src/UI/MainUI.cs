/*
 * Drives the in-game UI panel: it keeps the score and pow labels in step with PlayerData every
 * frame, shows the view with a fade, and opens the game-over and pause dialogs. Start looks up the
 * children by name and attaches the button handlers, so the panel must be assigned before Start
 * runs. Each handler hides its dialog and then passes control to GameManagers.
 */
using FairyGUI;
using UnityEngine;
using Assets.Scripts.Game.Core;

namespace Assets.Scripts.Game.UI
{
    /// <summary>
    /// Scene singleton set in Awake: the main view, with the score and the pow count during play, the
    /// game-over dialog and the pause dialog. Its buttons are the only way into Replay, GoHome and FH_Play.
    /// </summary>
    public class MainUI : MonoBehaviour
    {
        public static MainUI inst;

        /// <summary>
        /// The scene sets this private field before Start reads it.
        /// </summary>
        [SerializeField()] private UIPanel _uiPanel;
        private GComponent _uiView;
        private GObject _scoreText;
        private GObject _powText;
        private GComponent _gameOverDialog;
        private GComponent _pauseDialog;

        private void Awake()
        {
            MainUI.inst = this;
        }

        void Start()
        {
            // The view starts hidden until ShowUI. The children are found by name, so a renamed
            // child leaves a null reference here.
            _uiView = _uiPanel.ui;
            _uiView.visible = false;
            _scoreText = _uiView.GetChild("score");
            _powText = _uiView.GetChild("pow");
            // asCom is null when the child is not a component, and the next line would then fail.
            _gameOverDialog = _uiView.GetChild("gameOver").asCom;
            _gameOverDialog.visible = false;
            _gameOverDialog.GetChild("replayBtn").asButton.onClick.Add(ClickReplayBtn);
            _gameOverDialog.GetChild("homeBtn").asButton.onClick.Add(ClickHomeBtn);
            // Every handler is attached once, in Start. A second Start would add each one again.
            _gameOverDialog.GetChild("reviveBtn").asButton.onClick.Add(ClickReviveBtn);
            _pauseDialog = _uiView.GetChild("pause").asCom;
            _pauseDialog.visible = false;
            _pauseDialog.GetChild("continueBtn").asButton.onClick.Add(ClickContinueBtn);
            // Both dialogs share ClickHomeBtn, which hides both of them.
            _pauseDialog.GetChild("homeBtn").asButton.onClick.Add(ClickHomeBtn);
        }

        void Update()
        {
            _scoreText.text = PlayerData.inst.GetScore().ToString();
            _powText.text = PlayerData.inst._powCnt.ToString();
        }

        public void ShowUI()
        {
            // Setting alpha to 0 first makes the view fade in from fully clear to opaque over 0.2
            // seconds.
            _uiView.alpha = 0;
            _uiView.visible = true;
            _uiView.TweenFade(1, 0.2f);
        }

        /// <summary>A new run: score, combo and pow count zeroed, one revive.</summary>
        public void ClearScoreAndPow()
        {
            PlayerData.inst._score = 0;
            PlayerData.inst._comboCnt = 0;
            PlayerData.inst._powCnt = 0;
            PlayerData.inst._fhCnt = 1;
            // Calling Update directly shows the zeroed labels at once, without waiting for the
            // next frame.
            Update();
        }

        public void ShowGameOverDialog()
        {
            _gameOverDialog.GetChild("score").text = PlayerData.inst.GetScore().ToString();
            _gameOverDialog.GetChild("best").text = PlayerData.inst.GetMaxScore().ToString();
            // A new run sets one revive, so the button shows after the first death and hides after
            // the revive is used.
            _gameOverDialog.GetChild("reviveBtn").visible = PlayerData.inst._fhCnt > 0;
            _gameOverDialog.visible = true;
        }

        public void ShowPauseDialog()
        {
            // A time scale of 0 stops scaled time for the game objects. The Continue button sets
            // it back to 1.
            Time.timeScale = 0;
            _pauseDialog.visible = true;
        }

        void ClickReplayBtn(EventContext context)
        {
            _gameOverDialog.visible = false;
            GameManagers.inst.Replay();
        }

        void ClickReviveBtn(EventContext context)
        {
            _gameOverDialog.visible = false;
            GameManagers.inst.FH_Play();
        }

        void ClickContinueBtn(EventContext context)
        {
            _pauseDialog.visible = false;
            Time.timeScale = 1;
        }

        void ClickHomeBtn(EventContext context)
        {
            _gameOverDialog.visible = false;
            _pauseDialog.visible = false;
            _uiView.visible = false;
            GameManagers.inst.GoHome();
        }
    }
}
