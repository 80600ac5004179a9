/*
 * UI panels that appear by activating their own GameObject. Several start a coroutine when shown
 * and report back through an Action: the countdown ends, the bonus level has loaded, or the search
 * is done. Button handlers forward to GamePlayManager, UiManager or AdManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DataScripts;
using LevelsVisuals;
using TMPro;
using UnityEngine;

namespace GameUI
{
    public enum StoreItemType
    {
        Shirt,
        Animation,
        Character
    }

    public class UiPanelBase : MonoBehaviour
    {
        /// <summary>
        /// Puts the panel in its starting state: hidden until UiManager shows it.
        /// </summary>
        public virtual void Init()
        {
            Show(false);
        }

        public virtual void Show(bool show)
        {
            // Deactivating the GameObject also stops any coroutines running on it, so hiding a
            // panel cancels its countdown or wait.
            gameObject.SetActive(show);
        }
    }

    public class MainMenuUi : UiPanelBase
    {
        public void PlayButtonClicked()
        {
            GamePlayManager.Instance.StartSearching();
        }

        public void SettingsButtonClicked()
        {
            UiManager.Instance.ShowPanel(UiManager.UiPanelType.Settings);
        }
    }

    public class SearchingUi : UiPanelBase
    {
        public List<TextMeshProUGUI> opponentNames = new List<TextMeshProUGUI>();
        public float searchDuration = 1.5f;

        /// <summary>
        /// Names one opponent per AI, then calls back after searchDuration.
        /// </summary>
        public void StartSearching(Action onCompleted)
        {
            // One nickname per AI. With more AIs than texts, the extra names are only logged; with
            // fewer, the extra texts keep their old content.
            List<AI.AIController> opponents = GamePlayManager.Instance.aiControllers;
            for (int i = 0; i < opponents.Count; i++)
            {
                string nickname = FakeNicknames.GetRandomName();
                if (i < opponentNames.Count)
                {
                    opponentNames[i].text = nickname;
                }

                Debug.Log($"Opponent {i + 1}: {nickname}");
            }

            // Calling it again restarts the wait, so only the newest callback fires. Example:
            // calls at 0 s and 1 s with 1.5 s each fire once, at 2.5 s.
            StopAllCoroutines();
            StartCoroutine(CompleteSearching(onCompleted));
        }

        private IEnumerator CompleteSearching(Action onCompleted)
        {
            yield return new WaitForSeconds(searchDuration);
            onCompleted?.Invoke();
        }
    }

    public class BonusLoadingUi : UiPanelBase
    {
        public Action onBonusLevelLoaded;

        public override void Show(bool show)
        {
            base.Show(show);
            StopAllCoroutines();
            if (show)
            {
                StartCoroutine(WaitForBonusLevel());
            }
        }

        private IEnumerator WaitForBonusLevel()
        {
            // Checked once per frame until the current level is a bonus level and at least one of
            // its stages has been built.
            yield return new WaitUntil(() =>
            {
                Level level = LevelManager.Instance.CurrentLevel;
                return level != null && level.levelType == LevelType.BonusLevel && LevelManager.Instance.StageCount > 0;
            });
            Debug.Log("Bonus level loaded");
            onBonusLevelLoaded?.Invoke();
        }
    }

    public class GamePlayUi : UiPanelBase
    {
        public TextMeshProUGUI holdToRunText;
        public TextMeshProUGUI countdownText;
        public Action onCountDownCompleted;

        /// <summary>
        /// Showing the panel starts a 3-2-1 countdown of one second each.
        /// </summary>
        public override void Show(bool show)
        {
            base.Show(show);
            // Showing again restarts the countdown from 3, and hiding cancels it, so the callback
            // never fires for a hidden panel.
            StopAllCoroutines();
            if (show)
            {
                holdToRunText.gameObject.SetActive(true);
                StartCoroutine(CountDown());
            }
        }

        private IEnumerator CountDown()
        {
            countdownText.gameObject.SetActive(true);
            // Shows 3, 2 and 1 for one second each, so the callback comes 3 s after Show.
            for (int i = 3; i > 0; i--)
            {
                countdownText.text = i.ToString();
                Debug.Log($"Countdown {i}");
                yield return new WaitForSeconds(1f);
            }

            countdownText.gameObject.SetActive(false);
            onCountDownCompleted?.Invoke();
        }
    }

    public class LevelCompletedUi : UiPanelBase
    {
        public TextMeshProUGUI rankText;

        public void UpdateFinishUi(Level level, int rank)
        {
            rankText.text = $"#{rank}";
            Debug.Log($"Level {level.levelId} completed, rank {rank}");
        }

        /// <summary>
        /// Shows an interstitial (AdManager skips it within the cooldown), then the next level.
        /// </summary>
        public void ContinueButtonClicked()
        {
            // With an AdManager present, the next level loads only when the interstitial's
            // callback runs; without one, it loads at once.
            if (AdManager.instance)
            {
                AdManager.instance.showInterstitial(() => GamePlayManager.Instance.LoadNextLevel());
            }
            else
            {
                GamePlayManager.Instance.LoadNextLevel();
            }
        }
    }

    public class BonusFinishUi : UiPanelBase
    {
        public TextMeshProUGUI goldText;

        public void SetupPanel(int completedActors)
        {
            // Example: 3 actors at 25 gold per actor add 75 and show "+75".
            int gold = completedActors * FirebaseController.BonusLevelGoldPerActor;
            // Adds to the stored total on every call, so calling SetupPanel twice for one bonus
            // round pays twice.
            GameManager.Instance.GoldCount += gold;
            goldText.text = $"+{gold}";
            Debug.Log($"Bonus level: {completedActors} actors made it, +{gold} gold, total {GameManager.Instance.GoldCount}");
        }

        public void ContinueButtonClicked()
        {
            // Unlike LevelCompletedUi, this path shows no interstitial.
            GamePlayManager.Instance.LoadNextLevel();
        }
    }

    public class SettingsPanel : UiPanelBase
    {
        public void BackButtonClicked()
        {
            UiManager.Instance.ShowPanel(UiManager.UiPanelType.Previous);
        }
    }
}
