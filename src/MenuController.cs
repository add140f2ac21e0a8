/*
 * Handles the main menu buttons, optionally playing a click sound and waiting its full length
 * before acting. Start reveals a comics panel with a fade-in, or loads MainScene directly when no
 * panel is assigned. The panel's Continue button loads MainScene, and Exit quits the application.
 * Awake sets up the one AudioSource that every click coroutine uses.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Controls the main menu interactions: Start, Exit, and Comics continue.
/// </summary>
public class MenuController : MonoBehaviour
{
    [Header("Audio")]
	[SerializeField] private AudioClip clickSound;

	[Header("Comics")]
	[SerializeField] private GameObject comicsObject;
	[SerializeField] private float comicsFadeDuration = 0.5f;

	private AudioSource audioSource;
	private CanvasGroup comicsCanvasGroup;

	private void Awake()
	{
		audioSource = GetComponent<AudioSource>();
		// Reuses an AudioSource already on the object, or adds one, so PlayOneShot always has a
		// target.
		if (audioSource == null)
		{
			audioSource = gameObject.AddComponent<AudioSource>();
		}

		GameAudioMixer.Bind(SfxCategory.UI, audioSource);
	}

    /// <summary>
    /// Called when Start button is clicked.
    /// </summary>
    public void OnStartClicked()
    {
        if (clickSound != null)
        {
			StartCoroutine(PlayClickAndShowComics());
        }
        else
        {
            ShowComics();
        }
    }

	private void ShowComics()
	{
		if (comicsObject != null)
		{
			comicsObject.SetActive(true);

			// The CanvasGroup is looked up or added only once and then cached, so repeated Start
			// clicks reuse it.
			if (comicsCanvasGroup == null)
			{
				comicsCanvasGroup = comicsObject.GetComponent<CanvasGroup>();
				if (comicsCanvasGroup == null)
				{
					comicsCanvasGroup = comicsObject.AddComponent<CanvasGroup>();
				}
			}

			// Resetting alpha to 0 on every call makes each fade start from invisible.
			comicsCanvasGroup.alpha = 0f;
			StartCoroutine(FadeInComics());
		}
		else
		{
			SceneManager.LoadScene("MainScene");
		}
	}

	private System.Collections.IEnumerator FadeInComics()
	{
		float elapsed = 0f;
		// With a 0.5 duration and 0.1s frames, alpha steps 0.2, 0.4 and so on up to 1. Unscaled
		// time keeps the fade running even when Time.timeScale is 0. A duration of 0 or less skips
		// the loop, and the line after it sets alpha to 1.
		while (elapsed < comicsFadeDuration)
		{
			elapsed += Time.unscaledDeltaTime;
			comicsCanvasGroup.alpha = Mathf.Clamp01(elapsed / comicsFadeDuration);
			yield return null;
		}
		comicsCanvasGroup.alpha = 1f;
	}

    /// <summary>
    /// Called when "Continue" button inside comics panel is clicked.
    /// </summary>
    public void OnComicsContinueClicked()
    {
        if (clickSound != null)
        {
			StartCoroutine(PlayClickAndExecute(() => SceneManager.LoadScene("MainScene")));
        }
        else
        {
            SceneManager.LoadScene("MainScene");
        }
    }

    /// <summary>
    /// Called when Exit button is clicked.
    /// </summary>
    public void OnExitClicked()
    {
        if (clickSound != null)
        {
			StartCoroutine(PlayClickAndExecute(() => QuitGame()));
        }
        else
        {
            QuitGame();
        }
    }

    private void QuitGame()
    {
        Application.Quit();
    }

	private System.Collections.IEnumerator PlayClickAndShowComics()
	{
		audioSource.PlayOneShot(clickSound);
		// Waiting the clip's full length keeps a scene load or quit from cutting the sound off.
		yield return new WaitForSeconds(clickSound.length);
		ShowComics();
	}

	private System.Collections.IEnumerator PlayClickAndExecute(System.Action action)
	{
		audioSource.PlayOneShot(clickSound);
		yield return new WaitForSeconds(clickSound.length);
		action?.Invoke();
	}
}
