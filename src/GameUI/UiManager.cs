/*
 * Keeps a single UiManager that shows exactly one of seven registered panels at a time. Awake
 * wires handlers to events from SeasonManager, GamePlayManager and the panels themselves, and each
 * handler calls ShowPanel. The current and previous panel types are tracked so a request for
 * Previous steps back one panel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameUI
{
    public class UiManager : MonoBehaviour
    {
        public static int announcementCount;
        public Camera uiCamera;
        private List<UiPanelBase> _uiPanels;

        public MainMenuUi mainMenuUi;
        public SearchingUi searchingUi;
        public BonusLoadingUi bonusLoadingUi;
        public GamePlayUi gamePlayUi;
        public LevelCompletedUi levelCompletedUi;
        public BonusFinishUi bonusCompletedUi;
        public SettingsPanel settingsPanel;
        public GameObject rateUsPanel;

        private UiPanelType _previousPanelType;
        private UiPanelType _currentPanelType;

        /// <summary>
        /// Except for Previous, each value's integer equals the index of its panel in _uiPanels;
        /// Previous (7) matches no index.
        /// </summary>
        public enum UiPanelType
        {
            MainPanel, SearchPanel, BonusLoading, GamePlay, LevelCompleted, BonusCompleted, Settings, Previous
        }

        public static UiManager Instance { get; private set; }
        private void Awake()
        {
            // A later copy destroys itself and returns before subscribing, so handlers are not
            // registered twice.
            if (Instance)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            // Order must follow UiPanelType, because ShowPanel picks the panel by comparing list
            // index to the enum value.
            _uiPanels = new List<UiPanelBase>()
            {
                mainMenuUi,searchingUi,bonusLoadingUi,gamePlayUi,levelCompletedUi,bonusCompletedUi, settingsPanel
            };

            // SeasonManager.Instance and GamePlayManager.Instance must already be set when Awake
            // runs, or these subscriptions throw a NullReferenceException.
            SeasonManager.Instance.OnGameFinishProcessed += OnGameFinished;
            GamePlayManager.Instance.onSearchingStarted += OnSearchingStarted;
            GamePlayManager.Instance.onLoadBonusLevelCalled += LoadBonusLevel;
            GamePlayManager.Instance.onBonusLevelCompleted += OnBonusLevelFinished;
            gamePlayUi.onCountDownCompleted += () => { GamePlayManager.Instance.StartGame(); };
            bonusLoadingUi.onBonusLevelLoaded += () => { ShowPanel(UiPanelType.GamePlay); };
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Start()
        {
            ShowPanel(UiPanelType.MainPanel);
            // Every later level initialization returns the UI to the main menu.
            GamePlayManager.Instance.onLevelInitialized += (level) => { ShowPanel(UiPanelType.MainPanel); };
        }

        private void OnSearchingStarted()
        {
            ShowPanel(UiPanelType.SearchPanel);
            // The callback switches to GamePlay once searching finishes.
            searchingUi.StartSearching(()=>ShowPanel(UiPanelType.GamePlay));
        }

        private void LoadBonusLevel()
        {
            ShowPanel(UiPanelType.BonusLoading);
        }

        private void OnGameFinished(DataScripts.Level level,int rank)
        {
            ShowPanel(UiPanelType.LevelCompleted);
            levelCompletedUi.UpdateFinishUi(level,rank);
        }

        private void OnBonusLevelFinished(int completedActor)
        {
            // The panel is filled with the result before it is made visible.
            bonusCompletedUi.SetupPanel(completedActor);
            ShowPanel(UiPanelType.BonusCompleted);
        }

        /// <summary>
        /// Calls Init on each registered panel.
        /// </summary>
        public void Initialize()
        {
            foreach (UiPanelBase panel in _uiPanels)
            {
                panel.Init();
            }
        }

        public void ShowPanel(UiPanelType panelType)
        {
            if (panelType == UiPanelType.Previous)
            {
                if (_previousPanelType == UiPanelType.Previous)
                {
                    _previousPanelType = UiPanelType.MainPanel;
                }

                // The recursion records the panel being left as previous, so two Previous calls in
                // a row swap back and forth, e.g. Main, Settings, Previous shows Main with
                // Settings stored.
                ShowPanel(_previousPanelType);
                return;
            }
            _previousPanelType = _currentPanelType;
            _currentPanelType = panelType;
            for (int i = 0; i < _uiPanels.Count; i++)
            {
                // Only the matching index is shown, e.g. GamePlay (3) shows gamePlayUi and hides
                // the other six.
                _uiPanels[i].Show((int)panelType == i);
            }
        }

        public void GoToStorePage()
        {
        }
    }
}
