/*
 * Drives the round loop for a catching game: the player object moves and wraps horizontally, a
 * coroutine drops a ball every 1.5 s, and balls report back through BallHit and BallMissed. A miss
 * only sets flags; Update then either spends a stored skip in powerup mode or ends the round,
 * saving progress and clearing balls. Each catch raises score, money and the gravity written onto
 * the ball prefab, so later balls fall faster. Money, skips, slow-down seconds, mode and per-mode
 * highscores persist in PlayerPrefs, loaded in Start and written at game over, on purchases and on
 * quit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class ct_movement : MonoBehaviour
{
    public GameObject BallPrefab;
    /// <summary>
    /// False between rounds; BallMissed clears it and a start input or a spent skip sets it again.
    /// </summary>
    bool GameOn = false;
    bool KeepGoingLeft = true;
    bool KeepGoingRight = true;
    float spawnPoint;
    public Text ScoreDisplay;
    public Text HighscoreDisplay;
    public int score = 0;
    /// <summary>
    /// Set by BallMissed and consumed by Update on its next frame to choose between spending a skip
    /// and ending the round.
    /// </summary>
    bool ballDropped = false;
    public bool powerupMode = false;
    public Text moneyDisplay;
    public GameObject puMiss;
    public GameObject puSlow;
    public Text puMissText;
    public Text puSlowText;
    /// <summary>
    /// Stored skips: each one lets a round in powerup mode continue past one miss.
    /// </summary>
    int IgnoreMissed = 0;
    bool HalfSpeed = false;
    int money;
    /// <summary>
    /// Seconds of slow-down left; HalfSpeedCounter lowers it only while a round is on in powerup
    /// mode.
    /// </summary>
    int HalfSpeedRemaining;
    int highscore_pu = 0;
    /// <summary>
    /// Base gravity scale for balls; reset to 1.25 each round and raised by 0.05 per catch.
    /// </summary>
    float gravity = 1.25f;

    // Use this for initialization
    void Start()
    {
        if (PlayerPrefs.HasKey("money"))
        {
            money = PlayerPrefs.GetInt("money");
        }
        else {
            // With no stored key, money keeps its initial value of 0 and the key is created.
            PlayerPrefs.SetInt("money", 0);
        }

        if (PlayerPrefs.HasKey("ignoremissed"))
        {
            IgnoreMissed = PlayerPrefs.GetInt("ignoremissed");
            puMissText.text = IgnoreMissed.ToString();
        }
        else {
            PlayerPrefs.SetInt("ignoremissed", 0);
        }

        moneyDisplay.text = "$"+money.ToString();
        // GetInt yields 0 for a missing key, so a first run shows a highscore of 0.
        HighscoreDisplay.text = "Highscore: " + PlayerPrefs.GetInt("highscore").ToString();

        if (PlayerPrefs.HasKey("highscore_pu")) {
            highscore_pu = PlayerPrefs.GetInt("highscore_pu");
        } else {
            PlayerPrefs.SetInt("highscore_pu", 0);
            highscore_pu = 0;
        }
        
        if (PlayerPrefs.HasKey("halfspeed"))
        {
            HalfSpeedRemaining = PlayerPrefs.GetInt("halfspeed");
            puSlowText.text = HalfSpeedRemaining.ToString() + " s";
            // Seconds left over from an earlier session restart the counter at once; it only ticks
            // while a round is on.
            if(HalfSpeedRemaining > 0)
            {
                HalfSpeed = true;
                StartCoroutine("HalfSpeedCounter");
            }
        }
        else
        {
            HalfSpeedRemaining = 0;
            PlayerPrefs.SetInt("halfspeed", HalfSpeedRemaining);
        }

            if (PlayerPrefs.HasKey("puMode"))
            {
                if (PlayerPrefs.GetInt("puMode") == 1)
                {
                    // ChangeMode toggles from the default off state, so calling it here turns
                    // powerup mode on and shows its UI.
                    ChangeMode();
                }
                else {
                    // Powerup UI is hidden by scaling it to zero rather than deactivating it.
                    moneyDisplay.transform.localScale = Vector3.zero;
                    puMiss.transform.localScale = Vector3.zero;
                    puSlow.transform.localScale = Vector3.zero;
                }
            }
            else {
                PlayerPrefs.SetInt("puMode", 0);
                moneyDisplay.transform.localScale = Vector3.zero;
                puMiss.transform.localScale = Vector3.zero;
                puSlow.transform.localScale = Vector3.zero;
            }

        gravity = 1.25f;
        // Gravity set on the prefab applies only to balls instantiated afterwards; balls already
        // in play keep their own Rigidbody2D settings.
        BallPrefab.GetComponent<Rigidbody2D>().gravityScale = gravity;

        Debug.Log("Highscores " + PlayerPrefs.GetInt("highscore") + " " + PlayerPrefs.GetInt("highscore_pu") + ", puMode " + powerupMode.ToString());
    }

    // Update is called once per frame
    void Update()
    {

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            GoLeft();
        }
        if (Input.GetKey(KeyCode.RightArrow))
        {
            GoRight();
        }

        // Restarting the game if ball is dropped

        if (GameOn == false && ballDropped == true)
        {
            // In powerup mode with a skip left, the round resumes; the spawner was never stopped,
            // so balls keep coming and the score is kept.
            if (IgnoreMissed != 0 && powerupMode == true)
            {
                GameOn = true;
                IgnoreMissed--;
                puMissText.text = IgnoreMissed.ToString();
            }
            else
            {
                // Game over: the highscore check runs before score is reset to 0, and progress is
                // saved here.
                StopCoroutine("BallSpawner");
                Debug.Log("Game over");
                CheckHighscore(score);

                PlayerPrefs.SetInt("money", money);
                PlayerPrefs.SetInt("ignoremissed", IgnoreMissed);
                PlayerPrefs.SetInt("halfspeed", HalfSpeedRemaining);
                PlayerPrefs.Save();

                score = 0;
                ScoreDisplay.text = score.ToString();
                ballDropped = false;
                HalfSpeed = false;
                StopCoroutine("HalfSpeedCounter");
                // Marking each ball as caught before destroying it keeps its invisibility callback
                // from calling BallMissed into the next round.
                foreach (ballCollision ball in FindObjectsOfType<ballCollision>())
                {
                    ball.catched = true;
                    Destroy(ball.gameObject);
                }
            }
        }

        // Starting the game

        if (GameOn == false && Input.GetKeyDown(KeyCode.Space))
        {
            // Space starts a round only while none is running; resetting gravity undoes the
            // speed-up from the previous round.
            GameOn = true;
            gravity = 1.25f;
            BallPrefab.GetComponent<Rigidbody2D>().gravityScale = gravity;
            StartCoroutine("BallSpawner");
            Debug.Log("Game on");
            // Restarts the slow-down counter stopped at game over if seconds remain.
            ResumeHalfSpeed();
        }

        // Once the remaining seconds reach zero, the counter stops and the slow-down is marked
        // off.
        if(HalfSpeed == true && HalfSpeedRemaining <= 0)
        {
            StopCoroutine("HalfSpeedCounter");
            puSlowText.text = "OFF";
            HalfSpeed = false;
        }
    }

    IEnumerator BallSpawner()
    {
        while (true)
        {
            // The int overload of Random.Range excludes its maximum, so x is a whole number from
            // -8 to 7.
            spawnPoint = UnityEngine.Random.Range(-8, 8);
            Instantiate(BallPrefab, new Vector2(spawnPoint, 5f), Quaternion.identity);
            Debug.Log("Ball spawned");
            yield return new WaitForSeconds(1.5f);
            Debug.Log("Wait is over");
        }
    }

    public void BallHit()
    {
        Debug.Log("Ball catched");
        score = score + 1;
        money = money + 1;
        moneyDisplay.text = "$" + money.ToString();
        ScoreDisplay.text = score.ToString();
        // Example: from 1.25, four catches give 1.45; with slow-down active in powerup mode the
        // prefab gets 0.725, otherwise 1.45.
        gravity = gravity + 0.05f;
        if (HalfSpeed == true && powerupMode == true)
        {
            BallPrefab.GetComponent<Rigidbody2D>().gravityScale = gravity/2;

        }
        else {
            BallPrefab.GetComponent<Rigidbody2D>().gravityScale = gravity;
        }
    }

    public void BallMissed()
    {
        Debug.Log("Ball missed");
        // Only flags are set here; Update handles the outcome on its next frame.
        GameOn = false;
        ballDropped = true;
    }

    /// <summary>
    /// Same start sequence as the Space key in Update, for a UI button.
    /// </summary>
    public void StartGameButtonClick()
    {
        if (GameOn == false)
        {
            GameOn = true;
            gravity = 1.25f;
            BallPrefab.GetComponent<Rigidbody2D>().gravityScale = gravity;
            StartCoroutine("BallSpawner");
            ResumeHalfSpeed();
        }
    }

    void ResumeHalfSpeed()
    {
        if (HalfSpeed == false && HalfSpeedRemaining > 0)
        {
            HalfSpeed = true;
            StartCoroutine("HalfSpeedCounter");
        }
    }

    void GoLeft()
    {
        // Moves 25 units per second; passing x = -11 wraps the object to x = 11, with y fixed at
        // -3.3.
        transform.Translate(Vector2.left * Time.deltaTime * 25f);

        if (transform.position.x < -11f)
        {
            transform.position = new Vector3(11f, -3.3f, 0f);
        }
    }

    void GoRight()
    {
        transform.Translate(Vector2.right * Time.deltaTime * 25f);

        if (transform.position.x > 11f)
        {
            transform.position = new Vector3(-11f, -3.3f, 0f);
        }
    }

	/// <summary>
	/// Button-held movement: the coroutine moves one step per frame until Stop is called.
	/// </summary>
	public void StartGoingLeft() {
		StartCoroutine("GoingLeft");
	}



	public void StartGoingRight() {
		StartCoroutine("GoingRight");
	}

		/// <summary>
		/// Stops both directions regardless of which one was started.
		/// </summary>
		public void Stop() {
			StopCoroutine("GoingRight");
			StopCoroutine("GoingLeft");
		}

		IEnumerator GoingRight() {
			while(true) {
				GoRight();
				// Yielding WaitForEndOfFrame gives one GoRight step per rendered frame, scaled by
				// Time.deltaTime.
				yield return new WaitForEndOfFrame();
			}
		}

		IEnumerator GoingLeft() {
			while(true) {
				GoLeft();
				yield return new WaitForEndOfFrame();
			}
		}
    public void QuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Records are kept per mode: powerup mode compares with the cached highscore_pu, normal mode
    /// with the stored highscore, and only a strictly higher score is saved.
    /// </summary>
    public void CheckHighscore(int newscore)
    {
        
        if (powerupMode == true)
        {
            if (newscore > highscore_pu)
            {
                PlayerPrefs.SetInt("highscore_pu", newscore);
                highscore_pu = newscore;
                PlayerPrefs.Save();
                HighscoreDisplay.text = "Highscore: " + PlayerPrefs.GetInt("highscore_pu").ToString();
            }
        }
        else
        {
            if (newscore > PlayerPrefs.GetInt("highscore"))
            {
                PlayerPrefs.SetInt("highscore", newscore);
                PlayerPrefs.Save();
                HighscoreDisplay.text = "Highscore: " + PlayerPrefs.GetInt("highscore").ToString();
            }
        }
    }

    /// <summary>
    /// Toggles the mode and swaps which highscore is shown; the mode itself is saved only in
    /// OnApplicationQuit.
    /// </summary>
    public void ChangeMode()
    {
        if(powerupMode == true)
        {
            powerupMode = false;
            Debug.Log("Powerup mode off");
            moneyDisplay.transform.localScale = Vector3.zero;
            puMiss.transform.localScale = Vector3.zero;
            puSlow.transform.localScale = Vector3.zero;
            HighscoreDisplay.text = "Highscore: " + PlayerPrefs.GetInt("highscore").ToString();
        }
        else
        {
            powerupMode = true;
            Debug.Log("Powerup mode on");
            moneyDisplay.transform.localScale = Vector3.one;
            puMiss.transform.localScale = Vector3.one;
            puSlow.transform.localScale = Vector3.one;
            HighscoreDisplay.text = "Highscore: " + PlayerPrefs.GetInt("highscore_pu").ToString();
        }
    }

    /// <summary>
    /// Costs 50 money for 30 more seconds; buying while active extends the time without starting a
    /// second counter. Example: 12 s left plus one purchase gives 42 s.
    /// </summary>
    public void HalfSpeedControl()
    {
        if(money >= 50)
        {
            if (HalfSpeed == false) {
                HalfSpeed = true;
                HalfSpeedRemaining = HalfSpeedRemaining + 30;
                StartCoroutine("HalfSpeedCounter");
            }
            else
            {
                HalfSpeedRemaining = HalfSpeedRemaining + 30;
            }
            money = money - 50;
            moneyDisplay.text = "$" + money.ToString();
            puSlowText.text = HalfSpeedRemaining.ToString() + " s";
        }
    }

    IEnumerator HalfSpeedCounter()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            // Between rounds and outside powerup mode the counter keeps waiting but does not
            // decrement.
            if(GameOn == true && powerupMode == true) {
                HalfSpeedRemaining--;
                puSlowText.text = HalfSpeedRemaining.ToString() + " s";
            }
        }
    }
        public void BuyIgnoreMissed()
    {
        // Costs 5 money per skip; unlike the slow-down purchase, the result is saved immediately.
        if (money >= 5)
        {
            money = money - 5;
            moneyDisplay.text = "$" + money.ToString();
            IgnoreMissed++;
            puMissText.text = IgnoreMissed.ToString();
            PlayerPrefs.SetInt("ignoremissed", IgnoreMissed);
            PlayerPrefs.SetInt("money", money);
            PlayerPrefs.Save();
        }
    }

        /// <summary>
        /// On exit, checks the current score against the highscore and saves every persisted value,
        /// including the mode.
        /// </summary>
        private void OnApplicationQuit() {
            CheckHighscore(score);
            PlayerPrefs.SetInt("ignoremissed", IgnoreMissed);
            PlayerPrefs.SetInt("money", money);
            PlayerPrefs.SetInt("halfspeed", HalfSpeedRemaining);
            if(powerupMode == true)
            {
                PlayerPrefs.SetInt("puMode", 1);
            }
            else
            {
                PlayerPrefs.SetInt("puMode", 0);
            }
            PlayerPrefs.Save();
        }

    public void OpenGameManual() {
        // Looks for manual.html in the working directory and opens it as a file URL; otherwise
        // opens the online manual.
        string path = Path.GetFullPath(".") + "/manual.html";
        Debug.Log(path);
        if(File.Exists(path)) {
            Application.OpenURL("file:///" + path);
        }
        else {
            Application.OpenURL("https://games.example/manuals/ballcatch.html");
        }
    }
}
