/*
 * Drives the falling hero and the state of the current run. Awake loads the level and intro flag.
 * Start sets up the camera offset, labels, bonus timer, ads, rate prompts, skin and level
 * textures. On the first visit to a cage level it also plays a camera cutscene. FixedUpdate moves
 * the hero under gravity, eases its tilt back to zero, moves the camera down only, and runs the
 * bonus countdown. OnTriggerEnter handles finish triggers, bonuses, traps and bounces. Progress,
 * score, coins and skin are kept in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

namespace rentevik.circle.hero
{
    public class Player : MonoBehaviour
    {
        public static Player instance;
        public GameConfig gameConfig;

        public float gravity = 9.8f;
        /// <summary>
        /// A positive speed moves the hero down and a negative one moves it up, so the starting
        /// value of -5 sends it upward first.
        /// </summary>
        public float speed = -5;
        public float jumpSpeed = 5;

        /// <summary>
        /// Caps the downward speed only. Upward speed is limited by jumpSpeed, which is set at each
        /// bounce.
        /// </summary>
        public float maxSpeed = 15;

        /// <summary>
        /// The lowest y the camera has followed. The camera moves only when the hero drops below
        /// it.
        /// </summary>
        float minCamera;
        float deltaCamera;
        
        public int crushNextPlatform;
        /// <summary>
        /// Tested above 2 on contact and reset to 0 after every non-bonus, non-finish contact.
        /// </summary>
        public int platformsInRow;
        
        public int score;
        public int level;
        public int coins;

        public bool armored;

        public Text scoreLabel;
        public Text bestLabel;
        public Text currentLevelLabel;
        public Text nextLevelLabel;

        bool finish;

        public GameObject finishMenu;

        public GameObject GameOverMenu;

        public GameObject shield;

        /// <summary>
        /// Grace period of 0.5 s after a trap hit, during which traps are ignored.
        /// </summary>
        float hitTimeout;
        /// <summary>
        /// Time left before the "contact" animator flag clears. It is set to 0.1 s on each bounce.
        /// </summary>
        public float contactTimeout;

        Animator animator;

        /// <summary>
        /// Extra tilt in degrees added to the base 90 around Z. FixedUpdate decays it toward zero.
        /// </summary>
        public float rotation;

        public Text scoreIncomeTemplate;
        public GameObject tail;

        public Text coinsLabel;

        public GameObject decalPrefab;

        public GameObject death;

        /// <summary>
        /// Where the hero died. Revive respawns it one row above this point.
        /// </summary>
        Vector3 contactPosition;

        public Material levelMaterial;
        public Material splatMaterial;

        /// <summary>
        /// True during the cage cutscene; it blocks FixedUpdate.
        /// </summary>
        bool isMovie;

        /// <summary>
        /// Seconds left on a bonus level. intTimer caches the whole second last written to the
        /// label, and isTimerActive becomes true on the first platform kill.
        /// </summary>
        float timer;
        int intTimer;
        bool isTimerActive;

        private void Awake()
        {
            instance = this;
            animator = GetComponent<Animator>();
            level = PlayerPrefs.GetInt("level", 0);
            // "intro" defaults to 0, so the first launch is the intro. The cage cutscene sets it
            // to 1.
            isIntro = PlayerPrefs.GetInt("intro", 0) == 0;
        }

        void Start()
        {            
            // The camera offset is taken before the hero moves, and UpdateCameraPosition keeps it
            // from then on.
            deltaCamera = Camera.main.transform.position.y - transform.position.y;
            UpdateCameraPosition();
            crushNextPlatform = 0;
            platformsInRow = 0;
            score = 0;
            armored = false;
            currentLevelLabel.text = "" + (level + 1);
            nextLevelLabel.text = "" + (level + 2);
            // The score carries over from the previous level's saved value. GameOver stores 0, so
            // a new run starts from zero.
            score = PlayerPrefs.GetInt("score", 0);

            if (Level.IsBonusLevel())
            {
                // A bonus level shows a 30-second timer instead of the score view. The timer only
                // counts down after NotifyPlatformKill.
                timer = 30;
                UpdateTimer();
                normalView.SetActive(false);
                timerView.SetActive(true);
            }
            else
            {
                UpdateScore();
                normalView.SetActive(true);
                timerView.SetActive(false);
            }

            coins = PlayerPrefs.GetInt("coins", 0);
            UpdateCoins();
            bestLabel.text = "Best: " + PlayerPrefs.GetInt("best", 0);

            // The interstitial is shown only at the start of a fresh run (saved score 0) and only
            // when no_ads is not 1.
            if (PlayerPrefs.GetInt("no_ads", 0) != 1 && score == 0)
            {
                AdsAnaliticsManager.instance.ShowInterstitial();
            }

            // Rate prompts appear only in the middle of a run, once at level 5 and once at level
            // 10. The level-10 prompt is also skipped when "rate" is set.
            if (score != 0)
            {
                if (level == 5 && PlayerPrefs.GetInt("rate5") == 0)
                {
                    PlayerPrefs.SetInt("rate5", 1);
                    RateMenu.instance.Show();
                }

                if (level == 10 && PlayerPrefs.GetInt("rate10") == 0 && PlayerPrefs.GetInt("rate") == 0)
                {
                    PlayerPrefs.SetInt("rate10", 1);
                    RateMenu.instance.Show();
                }
            }

            if (PlayerPrefs.GetInt("new_skin") == 1)
            {
                PlayerPrefs.SetInt("new_skin", 0);
                // A freed cage awards the skin at index level / 10 + 11. For example, level 10
                // gives skin 12 and level 20 gives skin 13. These are among the level-locked
                // skins.
                int skinNumber = (level / 10) + 12 - 1;
                SetSkin(skinNumber);
                MainMenu.instance.ShowNewSkin(skinNumber);
            }
            else
            {
                SetSkin(PlayerPrefs.GetInt("skin"));
            }

            // Textures cycle with the level. For example, with 4 themes, level 6 uses theme 2.
            levelMaterial.mainTexture = gameConfig.levelConfig.themes[level % gameConfig.levelConfig.themes.Length];
            splatMaterial.mainTexture = gameConfig.levelConfig.splatColors[level % gameConfig.levelConfig.splatColors.Length];

            // The cutscene plays once per cage level, keyed by "freedom" + level.
            if (Level.IsCageLevel(level) && PlayerPrefs.GetInt("freedom" + level) == 0)
            {
                PlayerPrefs.SetInt("freedom" + level, 1);
                Vector3 cameraPosition = Camera.main.transform.position;
                
                isMovie = true;
                
                // The camera drops 76 units over 1.5 s, holds for 3 s and returns (taking 15 s in
                // the intro). The bubble then shows for 3 s before play unlocks. In the intro,
                // play ends here by marking the intro done and opening the finish menu.
                DOTween.Sequence()
                    .Append(Camera.main.transform.DOMoveY(cameraPosition.y - 76, 1.5f))
                    .AppendInterval(3)
                    .Append(Camera.main.transform.DOMoveY(cameraPosition.y, isIntro ? 15 : 1.5f))
                    .AppendCallback(()=> { bubble.SetActive(true); })
                    .AppendInterval(3)
                    .AppendCallback(()=>
                    {
                        bubble.SetActive(false);
                        isMovie = false;
                        GetComponent<Animator>().enabled = true;
                        
                        if(isIntro)
                        {
                            PlayerPrefs.SetInt("intro", 1);
                            finishMenu.SetActive(true);
                        }
                    });
            }
            else
            {
                bubble.SetActive(false);
                // The Animator is enabled here or at the end of the cutscene.
                GetComponent<Animator>().enabled = true;
            }
        }

        /// <summary>
        /// Saves the choice and swaps the shared mesh and material. skin must be a valid index into
        /// both arrays.
        /// </summary>
        public void SetSkin(int skin)
        {
            PlayerPrefs.SetInt("skin", skin);
            GetComponent<MeshFilter>().sharedMesh = gameConfig.skins.mesh[skin];
            GetComponent<MeshRenderer>().sharedMaterial = gameConfig.skins.material[skin];
        }

        void FixedUpdate()
        {
            // Physics is skipped on frames longer than 0.05 s, during the cutscene, while the
            // market, rate or new-skin menu is open, and throughout the intro.
            if (Time.deltaTime > 0.05f || isMovie || IsActiveInterface()) return;
            if (isIntro) return;
            
            // The camera follows the hero downward only, so upward bounces leave it in place.
            if (transform.position.y < minCamera && !isMovie)
            {
                UpdateCameraPosition();
            }

            // Moves the hero down by speed·dt + ½·g·dt². For example, with speed 5, g 9.8 and dt
            // 0.02, that is 0.1 + 0.00196 ≈ 0.102 units.
            transform.position += Vector3.down * (speed * Time.deltaTime + gravity * Time.deltaTime * Time.deltaTime * 0.5f);
            if (rotation > 0)
            {
                // The tilt decays at 100 + 8·|rotation| degrees per second and is clamped at zero
                // so it does not overshoot. For example, a tilt of 10 with dt 0.02 becomes 10 -
                // 0.02·180 = 6.4.
                rotation -= Time.deltaTime * (100 + rotation * 8);
                if (rotation <= 0)
                {
                    rotation = 0;
                }
            }
            if (rotation < 0)
            {
                rotation += Time.deltaTime * (100 - rotation * 8);
                if (rotation >= 0)
                {
                    rotation = 0;
                }
            }
            transform.rotation = Quaternion.Euler(-90, 0, 90 + rotation);
            // Gravity raises speed every step, which turns a bounce into a fall; speed is then
            // capped at maxSpeed.
            speed += gravity * Time.deltaTime;
            if (speed > maxSpeed)
            {
                speed = maxSpeed;
            }

            if (hitTimeout > 0)
            {
                hitTimeout -= Time.deltaTime;
            }

            if (contactTimeout > 0)
            {
                contactTimeout -= Time.deltaTime;
                if (contactTimeout <= 0)
                {
                    animator.SetBool("contact", false);
                }
            }
            animator.SetFloat("speed", speed);
            
            // The countdown runs only after the first platform kill and only while no menu is
            // open. Dropping below zero finishes the level.
            if (isTimerActive && Level.IsBonusLevel() && timer > 0 && !IsActiveInterface())
            {
                timer -= Time.deltaTime;
                if (timer < 0)
                {
                    Finish();
                }
                else
                {
                    UpdateTimer();
                }
            }
        }

        /// <summary>
        /// MarketMenu may be absent from the scene, so it is null-checked. RateMenu and NewSkinMenu
        /// instances must exist.
        /// </summary>
        bool IsActiveInterface()
        {
            if (MarketMenu.instance != null && MarketMenu.instance.gameObject.activeSelf) return true;
            if (RateMenu.instance.gameObject.activeSelf) return true;
            if (NewSkinMenu.instance.gameObject.activeSelf) return true;

            return false;
        }
        
        /// <summary>
        /// Sets minCamera to the hero's current y and places the camera deltaCamera above it.
        /// </summary>
        void UpdateCameraPosition()
        {
            minCamera = transform.position.y;
            Vector3 cameraPosition = Camera.main.transform.position;
            cameraPosition.y = minCamera + deltaCamera;
            Camera.main.transform.position = cameraPosition;
        }

        public void NotifyPlatformKill()
        {
            if (!isTimerActive)
            {
                isTimerActive = true;
            }
        }
        
        public void AddScore(int value)
        {
            SpawnScoreIncome(value);
            score += value;
            UpdateScore();
            // The best label is hidden as soon as scoring starts.
            if (bestLabel.gameObject.activeInHierarchy)
            {
                bestLabel.gameObject.SetActive(false);
            }
        }

        void UpdateScore()
        {
            scoreLabel.text = "" + score;
            
            // The best score is saved as soon as the score passes it, not only at the end of a
            // run.
            if (score > PlayerPrefs.GetInt("best", 0))
            {
                PlayerPrefs.SetInt("best", score);
            }
        }

        public void UpdateCoins()
        {
            PlayerPrefs.SetInt("coins", coins);
            coinsLabel.text = "" + coins;
        }

        void UpdateTimer()
        {
            // The fill is a fraction of the 30-second start value.
            timerFill.fillAmount = timer / 30;
            int newIntTimer = Mathf.CeilToInt(timer);
            // The text changes only when the rounded-up second changes. For example, 65.2 s
            // becomes 66 and shows "01:06".
            if (newIntTimer != intTimer)
            {
                intTimer = newIntTimer;
                int m = intTimer / 60;
                int s = intTimer % 60;
                timerText.text = "" + m / 10 + m % 10 + ":" + s / 10 + s % 10;
                if (bestLabel.gameObject.activeInHierarchy)
                {
                    bestLabel.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Each popup is a copy of the template under the same parent and is destroyed after 0.95
        /// s.
        /// </summary>
        void SpawnScoreIncome(int value)
        {
            Text scoreIncome = Instantiate(scoreIncomeTemplate, scoreIncomeTemplate.transform.parent);
            scoreIncome.text = "+" + value;
            scoreIncome.gameObject.SetActive(true);
            Destroy(scoreIncome.gameObject, 0.95f);
        }

        void SpawnTimeIncome(float value)
        {
            Text scoreIncome = Instantiate(scoreIncomeTemplate, scoreIncomeTemplate.transform.parent);
            // The text always reads "+00:05".
            scoreIncome.text = "+00:05";
            scoreIncome.gameObject.SetActive(true);
            Destroy(scoreIncome.gameObject, 0.95f);
        }

        void DoArmor()
        {
            armored = true;
            
            shield.SetActive(true);
            // The shield copies the hero's current mesh so that it matches the skin.
            shield.GetComponent<MeshFilter>().sharedMesh = GetComponent<MeshFilter>().sharedMesh;
        }

        void DoDisarmor()
        {
            armored = false;
            shield.SetActive(false);
        }

        /// <summary>
        /// Guarded so that tracking, saving the next level and keeping the run score happen only
        /// once.
        /// </summary>
        void Finish()
        {
            if (!finish)
            {
                AdsAnaliticsManager.instance.TrackLevel(level + 1, score);
                PlayerPrefs.SetInt("level", level + 1);
                PlayerPrefs.SetInt("score", score);
                finishMenu.SetActive(true);
            }

            finish = true;
        }

        void PullOut(Collider other)
        {
            // Turns MainCilinder 35° about Y, relative to its current rotation, over 0.5 s. The
            // sign is +35 when the collider's closest point lies at a smaller x than the hero, and
            // -35 otherwise.
            MainCilinder.instance.transform.DORotateQuaternion(Quaternion.Euler(0, other.ClosestPoint(transform.position).x < transform.position.x ? 35 : -35, 0) * MainCilinder.instance.transform.rotation, 0.5f);
        }
        
        private void OnTriggerEnter(Collider other)
        {
            bool armorLost = false;
            if (other.GetComponent<End>() != null)
            {
                // On cage levels only the Cage end finishes the level. The cage's collider is
                // turned off, it rises 10 units, and new_skin is flagged for the next Start.
                if(Level.IsCageLevel(level))
                {
                    if (other.GetComponent<Cage>() != null)
                    {
                        SoundManager.instance.PlayOpenCage();
                        other.GetComponent<Collider>().enabled = false;
                        other.transform.DOMove(other.transform.position + Vector3.up * 10, 2f);
                        PlayerPrefs.SetInt("new_skin", 1);
                        PullOut(other);
                        Finish();
                    }
                }
                else
                {
                    Finish();
                }
            }
            else
            {
                // A bonus is consumed and returns early, so touching it never bounces the hero or
                // resets platformsInRow.
                Bonus bonus = other.GetComponent<Bonus>();
                if (bonus != null)
                {
                    if (bonus.bonusType == BonusType.Speed)
                    {
                        tail.SetActive(true);
                        // The speed bonus adds 5 increments to crushNextPlatform, spaced 0.08 s
                        // apart, starting immediately.
                        for (int i = 0; i < 5; i++)
                        {
                            DOTween.Sequence().AppendInterval(0.08f * i).AppendCallback(()=>
                            {
                                crushNextPlatform ++;
                            });
                        }
                        
                        SoundManager.instance.PlayBonusSpeed();
                    }

                    if (bonus.bonusType == BonusType.Armor)
                    {
                        DoArmor();
                        SoundManager.instance.PlayBonusShield();
                    }

                    if (bonus.bonusType == BonusType.Coin)
                    {
                        coins++;
                        UpdateCoins();
                        SoundManager.instance.PlayBonusCoin();
                    }

                    if (bonus.bonusType == BonusType.Time)
                    {
                        timer += 5;
                        SpawnTimeIncome(5);
                        UpdateTimer();
                    }

                    Destroy(bonus.gameObject);
                    
                    return;
                }

                // After more than two platforms in a row, a contact adds to crushNextPlatform and
                // starts the grace period instead of testing for traps.
                if (platformsInRow > 2)
                {
                    crushNextPlatform++;
                    hitTimeout = 0.5f;
                }
                else
                {
                    // A trap hurts only outside the grace period. When armored, the hero loses the
                    // shield instead of dying, and a high trap also turns the cylinder.
                    if (hitTimeout <= 0 && other.GetComponent<Trap>() != null)
                    {
                        hitTimeout = 0.5f;
                        if (!armored)
                        {
                            SoundManager.instance.PlayDeath();
                            GameOver();
                            return;
                        }
                        else
                        {
                            DoDisarmor();
                            if(other.GetComponent<Trap>().isHigh)
                            {
                                PullOut(other);
                            }

                            armorLost = true;
                            SoundManager.instance.PlayShieldLost();
                        }
                    }
                }

                platformsInRow = 0;
            }

            // The hero bounces only while falling. Speed flips to -jumpSpeed and the position is
            // pushed up to the row line.
            if (speed > 0)
            {
                speed = -jumpSpeed;
                Vector3 newPosition = transform.position;
                // The row line is round((y - 0.1) / spaceHeight) · spaceHeight + 0.1. For example,
                // if spaceHeight were 2, y = 3.7 gives round(1.8) = 2, so the hero is lifted to
                // 4.1.
                float sortLine = Mathf.Round((newPosition.y - 0.1f) / Level.spaceHeight) * Level.spaceHeight + 0.1f;
                if (newPosition.y < sortLine)
                {
                    newPosition.y = sortLine;
                    transform.position = newPosition;
                }
                
                animator.SetBool("contact", true);
                contactTimeout = 0.1f;

                // No bounce sound plays on the contact that broke the shield, because
                // PlayShieldLost already played.
                if (!armorLost)
                {
                    if (armored)
                    {
                        SoundManager.instance.PlayShieldPlatform();
                    }
                    else
                    {
                        SoundManager.instance.PlayJump();
                    }
                }
                
                if (tail.activeInHierarchy)
                {
                    tail.SetActive(false);
                }

                // Hits on layer 9 leave a decal, parented to the object hit, at a random yaw.
                if (other.gameObject.layer == 9) //platform
                {
                    GameObject decal = Instantiate(decalPrefab, other.transform);
                    decal.transform.position = transform.position;
                    decal.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
                }
            }
        }

        /// <summary>
        /// Switches the hero to a physics fall by enabling gravity and making the collider solid.
        /// It saves the score as last_score and clears the saved score. Disabling the script stops
        /// FixedUpdate and Update.
        /// </summary>
        void GameOver()
        {
            animator.SetBool("death", true);
            GetComponent<Rigidbody>().useGravity = true;
            GetComponent<Collider>().isTrigger = false;
            PlayerPrefs.SetInt("last_score", score);
            PlayerPrefs.SetInt("score", 0);
            this.enabled = false;
            GameOverMenu.SetActive(true);
            death.SetActive(true);
            contactPosition = transform.position;
        }

        /// <summary>
        /// Undoes GameOver. It restores the score from last_score, respawns the hero one row above
        /// the death point, turns rigidbody gravity off and makes the collider a trigger again. It
        /// also has Level restore the previous platform and reset its rotation.
        /// </summary>
        public void Revive()
        {
            enabled = true;
            transform.position = contactPosition + Vector3.up * Level.spaceHeight;
            UpdateCameraPosition();
            score = PlayerPrefs.GetInt("last_score", 0);
            UpdateScore();
            death.SetActive(false);
            animator.SetBool("death", false);
            GetComponent<Rigidbody>().useGravity = false;
            GetComponent<Rigidbody>().Sleep();
            GetComponent<Collider>().isTrigger = true;
            Level.instance.RestorePrevPlatform();
            Level.instance.transform.rotation = Quaternion.identity;
        }
        
        /// <summary>
        /// Start shows normalView on normal levels and timerView on bonus levels.
        /// </summary>
        public GameObject normalView;
        public GameObject timerView;
        public Image timerFill;
        public Text timerText;

        public GameObject bubble;
        
        public bool isIntro;
    }
}
