/*
 * Builds and runs one level of a vertical tower. Start stacks 33 platforms, tubes and walls down
 * the Y axis, picking prefabs, units and bonuses by weighted chance from the level's config. Each
 * frame, Update breaks the next platform when the player drops below it or a crush is pending, and
 * moves units around the tower, turning them at the ends of their paths. KillPlatform advances
 * targetPlatform, scores, updates the progress bar and throws the platform apart; on bonus levels
 * it also appends a new platform, so the tower keeps growing. The fields current, last, platforms
 * and targetPlatform are shared by all of these and must stay in step.
 */
using DG.Tweening;
using Exploder;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace rentevik.circle.hero
{
    public class Level : MonoBehaviour
    {
        public static Level instance;

        public GameConfig gameConfig;

        public Transform player;

        /// <summary>
        /// Index in platforms of the next platform to break; the player passes it once their y
        /// drops 0.5 below its position.
        /// </summary>
        private int targetPlatform;

        /// <summary>
        /// Platforms in generation order; each index matches the current value used to place that
        /// platform, and RestorePrevPlatform overwrites an entry in place.
        /// </summary>
        private List<GameObject> platforms = new List<GameObject>();

        /// <summary>
        /// Vertical gap between platforms; GetPlatformPosition multiplies it by the index.
        /// </summary>
        public static float spaceHeight = 2.4f;
        /// <summary>
        /// Index of the platform being generated; GeneratePlatform reads it for the position, so
        /// callers set it first.
        /// </summary>
        int current;
        public RectTransform fill;
        public Text percentLabel;
        public ExploderObject rowExploder;
        public ExploderObject speedExploder;
        public UnitSet units;
        public DecalSet decals;
        public Material speedMaterial;
        public Material rowMaterial;
        public GameObject speedParticles;
        public GameObject rowParticles;
        LevelChances levelConfig;

        /// <summary>
        /// Index of the final platform. Start builds indices 0 to 32, and the one at 32 becomes the
        /// end platform unless this is a bonus level, where KillPlatform raises it with each new
        /// platform.
        /// </summary>
        int last = 32;

        public GameObject cagePrefab;
        public GameObject cageUnitPrefab;
        /// <summary>
        /// Remaining bonus counts for this level; GetWeightedLimited lowers them.
        /// </summary>
        private int[] bonusLimits;
        /// <summary>
        /// Prefab index of the last generated platform, -1 before the first; it selects which
        /// platform sets may follow.
        /// </summary>
        private int prevGeneratedPlatform = -1;



        private void Awake()
        {
            // Set in Awake so static helpers such as IsBonusLevel can reach the level before Start
            // runs.
            instance = this;
        }

        // Start is called before the first frame update
        void Start()
        {
            MainCilinder.instance.transform.rotation = Quaternion.identity;

            // Children already under the level are hidden before the generated ones are added.
            foreach (Transform p in transform)
                p.gameObject.SetActive(false);

            levelConfig = gameConfig.GetLevel(Player.instance.level);

            // Cloned so decrements by GetWeightedLimited never change the shared config array.
            bonusLimits = (int[])gameConfig.bonusLimits.Clone();
            // 33 passes create indices 0 to last. current must be set before GetNextPlatform,
            // because GeneratePlatform positions by it. Tubes are spaced 3.195 apart and turned by
            // a random multiple of 30 degrees.
            for (int i = 0; i < 33; i++)
            {
                current = i;
                platforms.Add(GetNextPlatform());
                GameObject tube = Instantiate(gameConfig.tubes[UnityEngine.Random.Range(0, gameConfig.tubes.Length)]);
                tube.transform.SetParent(transform);
                tube.transform.position = Vector3.down * (3.195f * i);
                tube.transform.rotation *= Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 12) * 360f / 12);
                
            }
            for (int i = 0; i < 11; i++)
            {
                SpawnWall(i);
            }

            // The progress bar starts empty; KillPlatform widens it.
            Vector2 size = fill.sizeDelta;
            size.x = 0;
            fill.sizeDelta = size;
        }

        private void SpawnWall(int i)
        {
            // Walls are not parented to the level; index i places one 9.6 * i lower.
            GameObject wall = Instantiate(gameConfig.walls[UnityEngine.Random.Range(0, gameConfig.walls.Length)]);
            wall.transform.position += Vector3.down * (9.6f * i);
        }

        /// <summary>
        /// Replaces the platform the player last broke with a fresh copy of the first prefab at
        /// angle 0, then steps targetPlatform back so that platform must be broken again. current
        /// is swapped temporarily because GeneratePlatform takes its position from current; isFirst
        /// true keeps units off it.
        /// </summary>
        public void RestorePrevPlatform()
        {
            int lastCurrent = current;
            current = targetPlatform - 1;
            platforms[current] = GeneratePlatform(gameConfig.platforms[0], 0f, true);
            current = lastCurrent;
            targetPlatform--;
        }
        /// <summary>
        /// Picks the next prefab by weight and builds it. The roll covers every single-platform
        /// chance plus, after the first call, the chances of sets whose first entry matches the
        /// previous prefab; set ranges come after the single ones. Example: chances {2, 1},
        /// previous 0 and one set starting at 0 with chance 1 give max 4; a roll of 3.5 misses 2
        /// and 3 and lands in the set at 4, so the set's second prefab is built at the set's angle.
        /// </summary>
        private GameObject GetNextPlatform()
        {
            float max = 0;
            foreach (float f in levelConfig.platformChances)
                max += f;

            if (prevGeneratedPlatform != -1)
            {
                for (int i = 0; i < levelConfig.platformSetChances.Length && i < gameConfig.platformSets.Length; i++)
                    if (gameConfig.platformSets[i].first == prevGeneratedPlatform)
                        max += levelConfig.platformSetChances[i];
            }
            float target = UnityEngine.Random.Range(0, max);

            max = 0;

            for (int i = 0; i < levelConfig.platformChances.Length; i++)
            {
                max += levelConfig.platformChances[i];
                // prevGeneratedPlatform == -1 forces index 0 at angle 0 on the very first call.
                if (target <= max || prevGeneratedPlatform == -1)
                {
                    // A whole multiple of 30 degrees, in radians; GeneratePlatform converts it
                    // back to degrees.
                    float angle = UnityEngine.Random.Range(0, 12) * Mathf.PI * 2f / 12f;
                    if (prevGeneratedPlatform == -1)
                        angle = 0;
                    prevGeneratedPlatform = i;
                    return GeneratePlatform(gameConfig.platforms[i], angle, platforms.Count == 0);
                }
            }

            // max still holds the sum of the single chances here, so the set ranges continue from
            // it.
            if(prevGeneratedPlatform != -1)
            {
                for (int i = 0; i < levelConfig.platformSetChances.Length && i < gameConfig.platformSets.Length; i++)
                {
                    PlatformSet platformSet = gameConfig.platformSets[i];
                    if (platformSet.first == prevGeneratedPlatform)
                    {
                        max += levelConfig.platformSetChances[i];

                        if (target <= max)
                        {
                            prevGeneratedPlatform = platformSet.second;
                            // Set angles are stored in degrees and converted to radians for
                            // GeneratePlatform.
                            return GeneratePlatform(gameConfig.platforms[platformSet.second], platformSet.angle * Mathf.PI / 180f, false);
                        }

                    }

                }
            }

            // Reached only if the roll exceeds every cumulative range.
            return null;
        }

        /// <summary>
        /// Instantiates a platform at the index in current and turns it by ang radians about Y. It
        /// then adds at most one unit, one or two bonus rolls and, on the final index, a cage. When
        /// platforms.Count equals last on a non-bonus level, the prefab is swapped for the end
        /// platform.
        /// </summary>
        private GameObject GeneratePlatform(GameObject prefab, float ang, bool isFirst)
        {
            bool isLast = false;
            if (platforms.Count == last && !IsBonusLevel())
            {
                prefab = gameConfig.platformEnd;
                isLast = true;
            }
            GameObject platform = Instantiate(prefab, transform);
            platform.transform.position = GetPlatformPosition(current);
            // During the intro the end platform keeps its prefab rotation.
            if (isLast && Player.instance.isIntro)
                platform.transform.rotation = Quaternion.identity * platform.transform.rotation;
            else
                platform.transform.rotation = Quaternion.Euler(0, ang * 180 / Mathf.PI, 0) * platform.transform.rotation;
            Platform platformInstance = platform.GetComponent<Platform>();
            // Units go only on non-bonus levels, on platforms with a Platform component and at
            // least one location, and never on the first platform.
            if (!levelConfig.isBonus && platformInstance != null && !isFirst && (platformInstance.unitLocations.Length > 0))
            {
                GameObject unitPrefab = GetWeighted(gameConfig.units, levelConfig.unitChances);
                bool isMage = unitPrefab != null && unitPrefab.GetComponent<Unit>().isMage;
                // IsUnitsOnLevel gates by level, so a drawn unit may still be skipped.
                if (unitPrefab != null && IsUnitsOnLevel(isMage))
                {
                    Transform unitLocation = platformInstance.unitLocations[UnityEngine.Random.Range(0, platformInstance.unitLocations.Length)];
                    GameObject unit = Instantiate(unitPrefab);
                    unit.transform.SetParent(platform.transform);
                    unit.transform.position = unitLocation.position;
                    unit.transform.localRotation = unitLocation.localRotation;
                    Unit unitInstance = unit.GetComponent<Unit>();
                    // The unit takes its location's path length as remaining travel, which Update
                    // counts down.
                    unitInstance.location = unitLocation.GetComponent<Location>();
                    unitInstance.distance = unitInstance.location.distance;
                    // Registered so KillPlatform can stop this unit when the platform breaks.
                    platformInstance.units.Add(unitInstance);
                }
            }
            int bonusCount = 1;
            if (IsBonusLevel())
                bonusCount = 2;
            for (int i = 0; i < bonusCount; i++)
            {
                // A platform with more than five platforms still ahead of it draws from the
                // limited weighted bonus table; nearer the end, each roll gives a coin two times
                // in three. On bonus levels current and last grow together, so platforms added
                // after Start keep the gap at zero and take the coin branch.
                if (last - current > 5)
                {
                    GameObject bonusPrefab = GetWeightedLimited(gameConfig.bonuses, levelConfig.bonusChances, bonusLimits);
                    SpawnBonus(isLast, platform, bonusPrefab);
                }
                else
                {
                    GameObject bonusPrefab = UnityEngine.Random.Range(0, 3) < 2 ? gameConfig.bonusCoin : null;
                    SpawnBonus(isLast, platform, bonusPrefab);
                }
            }

            // The platform at index last gets the cage on cage levels, even when the end prefab
            // was not used.
            if (platforms.Count == last)
            {
                int target = Player.instance.level + 1;
                if (IsCageLevel(Player.instance.level))
                {
                    GameObject cage = Instantiate(cagePrefab, platform.transform);
                    cage.transform.localPosition = Vector3.zero - Vector3.up * 0.25f;
                    // The skin index is (level + 1) / 10 + 11: level 9 gives 12 and level 79 gives
                    // 19. The intro always uses 19.
                    int skinIndex = target / 10 + 12 - 1;
                    if (Player.instance.isIntro)
                        skinIndex = 19;
                    GameObject cagedUnit = Instantiate(cageUnitPrefab, platform.transform);
                    cagedUnit.GetComponentInChildren<MeshFilter>().sharedMesh = gameConfig.skins.mesh[skinIndex];
                    cagedUnit.GetComponentInChildren<MeshRenderer>().sharedMaterial = gameConfig.skins.material[skinIndex];
                    cagedUnit.transform.localPosition = Vector3.up * 0.25f;
                    // The bubble shows only in the intro.
                    cagedUnit.GetComponent<CageUnit>().bubble.SetActive(Player.instance.isIntro);
                }
            }

            return platform;
        }

        /// <summary>
        /// Outside the intro, ordinary units appear from level 10 and mages from level 20.
        /// </summary>
        private static bool IsUnitsOnLevel(bool isMage)
        {
            if (Player.instance.isIntro) return true;
            return (Player.instance.level >= 10 && !isMage) || (Player.instance.level >= 20 && isMage);
        }

        /// <summary>
        /// Places the bonus 1.5 from the platform's axis at a random angle and 0.8 above it,
        /// parented to the level rather than the platform. Nothing spawns for a null prefab or on
        /// the end platform.
        /// </summary>
        private void SpawnBonus(bool isLast, GameObject platform, GameObject bonusPrefab)
        {
            if (bonusPrefab != null && !isLast)
            {
                GameObject bonus = Instantiate(bonusPrefab, transform);
                float angle = UnityEngine.Random.Range(0, Mathf.PI * 2);
                bonus.transform.position = platform.transform.position + Vector3.forward * Mathf.Cos(angle) * 1.5f + Vector3.right * Mathf.Sin(angle) * 1.5f + Vector3.up * (0.8f);
            }
        }

        /// <summary>
        /// Outside the intro, true when level + 1 is a multiple of 10 from 10 to 80, that is,
        /// levels 9, 19 and so on up to 79.
        /// </summary>
        public static bool IsCageLevel(int level)
        {
            if (Player.instance.isIntro)
                return true;
            level += 1;
            return ((level % 10) == 0) && level > 0 && level < 90;
        }

        /// <summary>
        /// Loads the config on demand so the check works before Start; it relies on instance being
        /// set in Awake.
        /// </summary>
        public static bool IsBonusLevel()
        {
            if(instance.levelConfig == null)
            {
                instance.levelConfig = instance.gameConfig.GetLevel(Player.instance.level);
            }
            return instance.levelConfig.isBonus;
        }

        /// <summary>
        /// Roulette pick over the shorter of the two arrays: returns the first entry whose running
        /// weight reaches the roll. With weights {1, 3}, a roll of 2.5 gives index 1. Returns null
        /// when either array is empty.
        /// </summary>
        private GameObject GetWeighted(GameObject[] objects, float[] weights)
        {
            float max = 0;
            for (int i = 0; i < objects.Length && i < weights.Length; i++)
            {
                max += weights[i];
            }

            float target = UnityEngine.Random.Range(0, max);

            max = 0;

            for (int i = 0; i < objects.Length && i < weights.Length; i++)
            {
                max += weights[i];
                if (max >= target)
                {
                    return objects[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Same roulette as GetWeighted, but entries whose limit is 0 are left out of both passes.
        /// A pick lowers a positive limit by one; negative limits are never lowered, so they never
        /// run out. limits must be at least as long as the shorter of objects and weights.
        /// </summary>
        private GameObject GetWeightedLimited(GameObject[] objects, float[] weights, int[] limits)
        {
            float max = 0;
            for (int i = 0; i < objects.Length && i < weights.Length; i++)
            {
                if (limits[i] == 0) continue;
                max += weights[i];
            }

            float target = UnityEngine.Random.Range(0, max);

            max = 0;

            for (int i = 0; i < objects.Length && i < weights.Length; i++)
            {
                if (limits[i] == 0) continue;
                max += weights[i];
                if (max >= target)
                {
                    if (limits[i] > 0)
                        limits[i]--;
                    return objects[i];
                }
            }

            return null;
        }

        /// <summary>
        /// World position of platform i: y = -(2.4 * i - 0.1), so index 3 sits at -7.1.
        /// </summary>
        private Vector3 GetPlatformPosition(int i)
        {
            return Vector3.down * (spaceHeight * i - 0.1f);
        }

        private void DisableSegment(int segment, GameObject platform)
        {
            platform.transform.GetChild(segment).gameObject.SetActive(false);
            platform.transform.GetChild((segment + 1) % 24).gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            // Nothing advances while the player component is disabled.
            if (!Player.instance.enabled) return;
            // Falling 0.5 below the next platform's height breaks it as a plain kill.
            if (player.position.y < GetPlatformPosition(targetPlatform).y - 0.5f)
            {
                KillPlatform(false, false);
            }

            // Pending crushes are spent one per frame. Each counts as a row kill, and as a speed
            // kill while contactTimeout is positive.
            if (Player.instance.crushNextPlatform > 0)
            {
                Player.instance.crushNextPlatform--;
                KillPlatform(true, Player.instance.contactTimeout > 0);
            }

            foreach (Unit unit in units.items)
            {
                // Destroyed units and units in the middle of a turn are skipped.
                if (unit.isDestroyd || !unit.canMove) continue;

                if (unit.isMage)
                {
                    unit.mageTimer += Time.deltaTime;
                    // A mage fires once its timer passes 3 seconds while the player is within 5
                    // units. The firing runs in a DOTween sequence callback, which also resets the
                    // timer.
                    if(unit.mageTimer > 3 && Vector3.Distance(unit.transform.position, Player.instance.transform.position) < 5)
                    {
                        DOTween.Sequence().AppendCallback(()=>{

                            unit.mageTimer = 0;

                            GameObject fireball = Instantiate(unit.fireball);
                            unit.isFire = true;
                            unit.GetComponentInChildren<Animator>().SetBool("fire", true);

                            fireball.transform.SetParent(unit.transform.parent);
                            fireball.transform.position = unit.transform.position;
                            Unit fireballInstance = fireball.GetComponent<Unit>();
                            // The fireball starts with the mage's location and that location's
                            // full path length as its distance.
                            fireballInstance.location = unit.location;
                            fireballInstance.distance = fireballInstance.location.distance;
                            SoundManager.instance.PlayFireBall(fireball.transform.position);
                        });
                       
                    }
                }

                Vector3 oldPosition = unit.transform.position;
                // Units turn 40 degrees per second about the tower axis. The step is clamped to
                // the remaining distance, so distance lands on exactly 0 and the equality test
                // below fires.
                float speed = Time.deltaTime * 40;
                if (speed > unit.distance)
                    speed = unit.distance;
                // Point on the vertical axis at the unit's height, used as the pivot and to face
                // the unit outward.
                Vector3 pos = new Vector3(0, oldPosition.y, 0);
                // Mages stay in place; only their facing is refreshed.
                if(!unit.isMage)
                {
                    unit.transform.RotateAround(pos, Vector3.up, speed * unit.direction);
                    unit.distance -= speed;
                }
                Vector3 posnew = unit.transform.position;

                // Faces outward from the axis; direction 1 adds no turn and direction -1 adds -180
                // degrees.
                unit.transform.rotation = Quaternion.Euler(0, 90 * unit.direction - 90, 0) * Quaternion.LookRotation(posnew - pos);
                if (unit.distance == 0)
                {
                    // A fireball is destroyed at the end of its path. Its particle system is moved
                    // to the cylinder and stopped, so its particles can fade for 2 seconds before
                    // removal.
                    if(unit.isFireball)
                    {
                        unit.isDestroyd = true;
                        DOTween.Sequence().AppendCallback(() => {
                            if (unit != null)
                            {
                                ParticleSystem ps = unit.GetComponentInChildren<ParticleSystem>();
                                if(ps != null)
                                {
                                    ps.transform.SetParent(MainCilinder.instance.transform, true);
                                    ps.Stop();
                                    Destroy(ps.gameObject, 2);
                                }
                                unit.transform.DOKill();
                                Destroy(unit.gameObject);
                            }
                        });
                       
                        continue;
                    }
                    // Other units reverse, refill their distance and pause during a 0.3 second
                    // half turn. The null check covers a unit destroyed before the tween ends.
                    unit.direction = -unit.direction;
                    unit.distance = unit.location.distance;
                    unit.canMove = false;

                    unit.transform.DORotateQuaternion(Quaternion.Euler(0, 180, 0) * unit.transform.rotation, 0.3f).OnComplete(()=>
                    {
                        if (unit != null)
                            unit.canMove = true;
                    });
                }
            }
        }

        /// <summary>
        /// Breaks the platform at targetPlatform: advances the index, scores, updates the bar and
        /// turns every non-decal mesh into a flying, shrinking piece. row and speed pick the
        /// material and particles for Fireable pieces, with speed taking precedence. The platform
        /// at index last is never broken.
        /// </summary>
        private void KillPlatform(bool row, bool speed)
        {
            // Uses the index before the increment: breaking platform 16 with last at 32 shows 1600
            // / 31 = 51%.
            percentLabel.text = (targetPlatform * 100) / (last - 1) + "% complete";
            GameObject platform = platforms[targetPlatform];

            if (targetPlatform >= last)
                return;
            targetPlatform++;

            // The sound gets the streak before this kill; the tail turns on at the third platform
            // in a row.
            SoundManager.instance.PlayPlatform(Player.instance.platformsInRow);

            Player.instance.platformsInRow++;

            if (Player.instance.platformsInRow == 3)
            {
                Player.instance.tail.SetActive(true);
            }
            // Units are stopped and marked destroyed so Update skips them.
            foreach (Unit unit in platform.GetComponent<Platform>().units)
            {
                unit.transform.DOKill();
                unit.isDestroyd = true;
            }
            
            if (!IsBonusLevel())
            {
                // Score is streak times (level + 1): the third platform in a row on level 4 earns
                // 3 * 5 = 15.
                Player.instance.AddScore(Player.instance.platformsInRow * (Player.instance.level + 1));
            }
            else
            {
                Player.instance.NotifyPlatformKill();
            }

            Vector2 size = fill.sizeDelta;
            // Integer maths: 16 broken out of 32 gives a width of 90.
            size.x = 180 * targetPlatform / last;
            fill.sizeDelta = size;
            // Colliders are disabled so the player falls through while the pieces fly off.
            Collider[] colliders = platform.transform.GetComponentsInChildren<Collider>();
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = false;
            }

            foreach (MeshRenderer meshRenderer in platform.GetComponentsInChildren<MeshRenderer>())
            {
                // Decal renderers stay on the platform and are not thrown.
                if (meshRenderer.GetComponent<Decal>() != null)
                    continue;
                // Detached so each piece moves on its own.
                meshRenderer.transform.SetParent(null, true);
                Animator animator = meshRenderer.GetComponent<Animator>();
                if(animator != null)
                {
                    animator.enabled = false;
                }
                // With no gravity, pieces drift along their own -right at about 5 units per
                // second, sink at 1 and spin randomly until the scale tween removes them.
                Rigidbody rigidbody = meshRenderer.gameObject.AddComponent<Rigidbody>();
                rigidbody.centerOfMass = new Vector3(-1.5f, 0, 0);
                rigidbody.useGravity = false;
                rigidbody.velocity = -meshRenderer.transform.right * (5 + UnityEngine.Random.Range(-1f,1f)) - Vector3.up * 1;
                rigidbody.angularVelocity = new Vector3(UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(-3f, 3f), UnityEngine.Random.Range(-3f, 3f));
                if (meshRenderer.GetComponent<Fireable>() != null)
                {
                    if (speed)
                    {
                        meshRenderer.sharedMaterial = speedMaterial;

                        foreach (ParticleSystem ps in Instantiate(speedParticles, meshRenderer.transform).GetComponentsInChildren<ParticleSystem>())
                        {
                            ParticleSystem.ShapeModule shape = ps.shape;
                            // Particles emit from the piece's own mesh.
                            shape.meshRenderer = meshRenderer;
                        }

                    }
                    else 
                        if (row)
                    {
                        meshRenderer.sharedMaterial = rowMaterial;
                        foreach (ParticleSystem ps in Instantiate(rowParticles, meshRenderer.transform).GetComponentsInChildren<ParticleSystem>())
                        {
                            ParticleSystem.ShapeModule shape = ps.shape;
                            shape.meshRenderer = meshRenderer;
                        }
                    }
                }
                // Pieces shrink to nothing over 2 seconds and are then destroyed.
                meshRenderer.transform.DOScale(Vector3.zero, 2).OnComplete(() => { Destroy(meshRenderer.gameObject); });
            }

            // Bonus levels keep going: current and last both grow, a new platform is appended
            // below, and every third platform adds a wall at index current / 3.
            if(IsBonusLevel())
            {
                current++;
                last++;
                platforms.Add(GetNextPlatform());
                if (current % 3 == 0)
                    SpawnWall(current / 3);
            }
          
        }
    }
}
