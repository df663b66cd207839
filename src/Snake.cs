/*
 * Drives a snake head that steps one grid cell at a time: InputMove queues a turn, and Update
 * applies it every timerMax seconds, moves the head through LevelController.MovePlayer, then moves
 * each SnakePart and the empty1/empty2 markers onto entries counted back from the end of the
 * shared path list. Trigger contacts eat fraction pieces whose tag gives a value of 1, 2, 4 or 8.
 * A piece that fits the mission goes into AddPart, which packs values into parts holding at most
 * 8. A wrong piece is either spat back by BiggerSmallAnim or, when it would cross into a new group
 * of 8, bursts the last part in ErrouAMissaoEEstorou. The goingBack, waiting and stopping flags
 * pause stepping and input while these coroutines and GoingBack run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Unity.VisualScripting;

public class Snake : MonoBehaviour
{
	/// <summary>
	/// Seconds left until the next step. It starts at 1, so the first step comes one second after
	/// load, and Update resets it to LevelController.Instance.timerMax after each step.
	/// </summary>
	float timer = 1f;

	/// <summary>
	/// Marker objects that trail one and two cells behind the last part. Their sprites are shown
	/// with sortingOrder 4 and hidden with -500.
	/// </summary>
	public GameObject empty1;
	public SpriteRenderer empty1Spr;
	/// <summary>
	/// Only assigned on Easy, and only touched under Easy checks.
	/// </summary>
	public SpriteRenderer empty1Spr2;

	public GameObject empty2;
	public SpriteRenderer empty2Spr;

    public GameObject sprite;

	public Animator animator;

	public GameObject partPrefab;

	/// <summary>
	/// The part that AddPart fills next. It is the last entry of parts, or null while parts is
	/// empty.
	/// </summary>
	public SnakePart lastPart;

    public List<SnakePart> parts = new List<SnakePart>();
    /// <summary>
    /// Running total of eaten values. Mission checks compare it with missionController.startValue,
    /// AddPart raises it, and ClearLastPart lowers it.
    /// </summary>
    public int size;

    /// <summary>
    /// Read from the end: path[Count-1] is the cell GoingBack returns the head to, and parts[i]
    /// goes to path[Count-2-i].
    /// </summary>
    public List<GridNode> path = new List<GridNode>();

    /// <summary>
    /// Set only during the rewind in GoingBack. While it is set, Update pins the heading to
    /// lastHeadDirection and InputMove ignores input.
    /// </summary>
    public bool goingBack = false;
    /// <summary>
    /// Set after a hit or a burst. Only InputMove clears it, on input with magnitude above 0.1, so
    /// the snake stays still until the player presses a direction.
    /// </summary>
    public bool waiting = false;

	/// <summary>
	/// Set by the hit and rejection coroutines for their fixed durations. It blocks both input and
	/// stepping.
	/// </summary>
	public bool stopping = false;

    /// <summary>
    /// The order is load-bearing: (int)direction * 90 is the sprite's z rotation, so Right is 0°,
    /// Up 90°, Left 180° and Down 270°. Update steps along sprite.transform.right, which follows
    /// from that rotation.
    /// </summary>
    public enum HeadDirection {
        Right,
        Up,
        Left,
        Down
    }

    public HeadDirection lastHeadDirection;
    public HeadDirection headDirection;
    /// <summary>
    /// Turn queued by InputMove and applied at the next step.
    /// </summary>
    HeadDirection nextHeadDirection;

    void Start() {
        // The integer Random.Range excludes its upper bound, so this picks one of the four
        // directions.
        headDirection = (HeadDirection)Random.Range(0, 4);
        nextHeadDirection = headDirection;
        sprite = transform.GetChild(0).gameObject;
        animator = GetComponent<Animator>();
        sprite.transform.eulerAngles = new Vector3(0, 0, (int)headDirection * 90);

		// Expects the marker sprite to be the first child of each marker; on Easy empty1 also has
		// a second child.
		empty1Spr = empty1.transform.GetChild(0).GetComponent<SpriteRenderer>();
		if (LevelController.Instance.difficulty == LevelController.Difficulty.Easy) {
			empty1Spr2 = empty1.transform.GetChild(1).GetComponent<SpriteRenderer>();
		}

		empty2Spr = empty2.transform.GetChild(0).GetComponent<SpriteRenderer>();

		// empty1 starts visible. empty2 is shown only for missions above 8, where a second marker
		// cell is needed.
		empty1Spr.sortingOrder = 4;

		if (LevelController.Instance.missionController.mission > 8) {
			empty2Spr.sortingOrder = 4;
		} else {
			empty2Spr.sortingOrder = -500;
		}
    }

    /// <summary>
    /// The turn is only stored in nextHeadDirection and applied on the next step. Reversal is
    /// checked against the direction already applied, so a 180-degree turn is never accepted.
    /// </summary>
    public void InputMove(InputAction.CallbackContext context) {
        if (goingBack) return;
		if (stopping) return;
        Vector2 direction = context.ReadValue<Vector2>();
        // Touch input is thresholded at 5 along the dominant axis, and equal axes are ignored. For
        // example, (12, -3) has a larger x, and 12 > 5, so it queues Right unless the head faces
        // Left.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            if (Mathf.Abs(direction.y) > Mathf.Abs(direction.x)) {
                if (direction.y > 5 && headDirection != HeadDirection.Down) {
                    nextHeadDirection = HeadDirection.Up;
                } else if (direction.y < -5 && headDirection != HeadDirection.Up) {
                    nextHeadDirection = HeadDirection.Down;
                }
            } else if (Mathf.Abs(direction.y) < Mathf.Abs(direction.x)) {
                if (direction.x > 5 && headDirection != HeadDirection.Left) {
                    nextHeadDirection = HeadDirection.Right;
                } else if (direction.x < -5 && headDirection != HeadDirection.Right) {
                    nextHeadDirection = HeadDirection.Left;
                }
            }
        } else {
            // All four checks run in order, so a diagonal such as (1, 1) first sets Up and then
            // Right, ending on Right.
            if (direction.y > 0 && headDirection != HeadDirection.Down) {
                nextHeadDirection = HeadDirection.Up;
            }
            if (direction.y < 0 && headDirection != HeadDirection.Up) {
                nextHeadDirection = HeadDirection.Down;
            }
            if (direction.x > 0 && headDirection != HeadDirection.Left) {
                nextHeadDirection = HeadDirection.Right;
            }
            if (direction.x < 0 && headDirection != HeadDirection.Right) {
                nextHeadDirection = HeadDirection.Left;
            }
        }
        // This runs even when no turn was accepted, so any real press resumes stepping after a
        // hit.
        if (direction.magnitude > 0.1f) {
            waiting = false;
        }
    }

    void Update()
    {
        timer -= Time.deltaTime;
        // Counts down the 0.2 s window in which OnTriggerEnter2D ignores further fraction pieces.
        catchTimer -= Time.deltaTime;

        // During a rewind, the direction is forced back to the one held before the last step, so
        // the sprite faces the way it came.
        if (goingBack) {
            headDirection = lastHeadDirection;
            nextHeadDirection = lastHeadDirection;
            sprite.transform.eulerAngles = new Vector3(0, 0, (int)headDirection * 90);
        }
        // A step needs the timer to have expired and all three pause flags clear. Otherwise the
        // timer keeps running below zero and the step happens on the first frame the flags allow.
        if (timer < 0 && !goingBack && !waiting && !stopping) {
            // The turn sound plays only when the direction actually changes.
            if (nextHeadDirection != headDirection) {
                switch (nextHeadDirection) {
                    case HeadDirection.Up:
                        LevelController.Instance.soundController.PlayOnce(LevelController.Instance.soundController.snakeUp, 0.5f);
                        break;
                    case HeadDirection.Down:
                        LevelController.Instance.soundController.PlayOnce(LevelController.Instance.soundController.snakeDown, 0.5f);
                        break;
                    case HeadDirection.Left:
                        LevelController.Instance.soundController.PlayOnce(LevelController.Instance.soundController.snakeLeft, 0.5f);
                        break;
                    case HeadDirection.Right:
                        LevelController.Instance.soundController.PlayOnce(LevelController.Instance.soundController.snakeRight, 0.5f);
                        break;
                }
            }
            // Saved before turning so GoingBack can restore the previous heading.
            lastHeadDirection = headDirection;
            headDirection = nextHeadDirection;
            sprite.transform.eulerAngles = new Vector3(0, 0, (int)headDirection * 90);
            // The head moves one unit along its facing. When MovePlayer returns true, the Eat
            // animation is triggered.
            if (LevelController.Instance.MovePlayer(sprite.transform.right)) {
                animator.SetTrigger("Eat");
            }

            // n ends as the index of the last part, or 0 when there are no parts. The marker code
            // below uses it to find the next free cell.
            int n = 0;
            for (int x = 0; x < parts.Count; x++) {
                // With path.Count 10, part 0 goes to index 8 and part 1 to index 7. path must hold
                // at least parts.Count + 1 entries.
                GridNode g = path[path.Count - 2 - x];
                parts[x].Move(g.x, g.y);
                n = x;
            }

			// On Hard, empty1 takes the cell after the last part and empty2 the one after that.
			// For example, with 2 parts n goes 1 → 2, so empty1 lands on Count-4 and empty2 on
			// Count-5. With no parts, n stays 0, so they land on Count-2 and Count-3. The >= 0
			// guards skip a marker while path is too short.
			if (LevelController.Instance.difficulty == LevelController.Difficulty.Hard) {
				if (parts.Count != 0) {
					n++;
				}
				if (path.Count - 2 - n >= 0) {
					GridNode g = path[path.Count - 2 - n];
					empty1.GetComponent<FractionSPRCtrl>().Move(g.x, g.y);
				}
				n++;
				if (path.Count - 2 - n >= 0) {
					GridNode g = path[path.Count - 2 - n];
					empty2.GetComponent<FractionSPRCtrl>().Move(g.x, g.y);
				}
			} else {
				if (parts.Count != 0) {
					n++;
				}
				if (path.Count - 2 - n >= 0) {
					GridNode g = path[path.Count - 2 - n];
					empty1.GetComponent<FractionSPRCtrl>().Move(g.x, g.y);
				}
			}
            timer = LevelController.Instance.timerMax;
        }
    }

    /// <summary>
    /// Gives the unit vector for a heading, used as the spit direction in BiggerSmallAnim. The zero
    /// fallback is only reached for values outside the enum.
    /// </summary>
    Vector2 GetV2BasedOnDirection(HeadDirection dir) {
        switch (dir) {
            case HeadDirection.Up:
                return Vector2.up;
            case HeadDirection.Down:
                return Vector2.down;
            case HeadDirection.Left:
                return Vector2.left;
            case HeadDirection.Right:
                return Vector2.right;
        }
        return Vector2.zero;
    }

	/// <summary>
	/// Set to 0.2 s after a fraction is handled. PowerUp and Enemy contacts are checked before this
	/// guard, so they are never blocked by it.
	/// </summary>
	float catchTimer = 0f;
    void OnTriggerEnter2D(Collider2D collision)
    {
		if (collision.gameObject.tag == "PowerUp") {
			LevelController.Instance.soundController.PlayOnce(LevelController.Instance.soundController.powerUp, 0.5f);
			LevelController.Instance.livesController.GainLife();
			Destroy(collision.gameObject);
			return;
		}
        // Enemies are ignored while waiting, so a single contact during the rewind does not cost a
        // second life. MoveBack(1, true) rewinds one cell with the Explode animation.
        if (collision.gameObject.tag == "Enemy" && !waiting) {
			LevelController.Instance.soundController.PlayOnce(LevelController.Instance.soundController.seDeuMal, 0.5f);
			LevelController.Instance.livesController.LoseLife(true);
            MoveBack(1, true);
            return;
        }
		if (catchTimer > 0f) {
			return;
		}
        // Tags other than the four fraction tags leave value at 0, which skips eating but still
        // runs CheckEmpty.
        int value = 0;
        switch (collision.gameObject.tag) {
            case "Fraction1":
                value = 1;
                break;
            case "Fraction2":
                value = 2;
                break;
            case "Fraction4":
                value = 4;
                break;
            case "Fraction8":
                value = 8;
                break;
        }

		// True when the new total minus startValue equals the mission exactly. It is taken before
		// CheckMission runs.
		bool nearMission = false;

        if (value > 0) {
			catchTimer = 0.2f;
			int newValue = size + value;
			// Captured before CheckMission so the Hard branch can tell whether the mission value
			// changed during the check.
			int mission = LevelController.Instance.missionController.mission;
			if (newValue - LevelController.Instance.missionController.startValue == LevelController.Instance.missionController.mission) {
				nearMission = true;
			}
            bool isRight = LevelController.Instance.missionController.CheckMission(newValue);
			if (LevelController.Instance.difficulty == LevelController.Difficulty.Hard) {
				if (!isRight) {
					// Counts how many groups of 8 the old and new totals reach, with an extra
					// group on missions above 8 while the total is still short of the mission.
					// Example with startValue 0 and mission 16: size 5 gives ceil(5/8)=1, plus 1 =
					// 2. newValue 9 gives ceil(9/8)=2, plus 1 because 9 < 16, = 3. 3 > 2, so the
					// burst path runs if CheckOldSize(9) agrees.
					int oldDivBy8 = (int)Mathf.Ceil(size / 8f);
					if (LevelController.Instance.missionController.mission > 8 && (size - LevelController.Instance.missionController.startValue) <= 8) {
						oldDivBy8 += 1;
					}
					int newDivBy8 = (int)Mathf.Ceil(newValue / 8f);
					if (LevelController.Instance.missionController.mission > 8 && (newValue - LevelController.Instance.missionController.startValue) < LevelController.Instance.missionController.mission) {
						newDivBy8 += 1;
					}
					// The burst applies only when the old total is not already a multiple of 8;
					// otherwise the piece is spat back.
					if (newDivBy8 > oldDivBy8 && LevelController.Instance.missionController.CheckOldSize(newValue) && size % 8 != 0) {
						waiting = true;
						StartCoroutine(ErrouAMissaoEEstorou(collision.gameObject));
					} else {
						StartCoroutine(BiggerSmallAnim(collision.gameObject));
					}
				} else {
					LevelController.Instance.EatFraction(collision.gameObject, Vector2.zero);
					LevelController.Instance.soundController.PlayOnce(LevelController.Instance.soundController.eat, 0.5f);
                    // AddPart is skipped only when the mission was 16 before the check,
                    // CheckMission changed it, and size is a multiple of 8.
                    if (mission != 16 || mission == LevelController.Instance.missionController.mission || size % 8 != 0) {
                        AddPart(value);
                    }
					if (nearMission) {
						StartCoroutine(CompleteMissionBigSmall());
					}
				}
			} else {
				if (!isRight) {
					// Same group-of-8 test without the mission adjustment. For example, size 5
					// gives 1 and newValue 9 gives 2, so the test passes.
					int oldDivBy8 = (int)Mathf.Ceil(size / 8f);
					int newDivBy8 = (int)Mathf.Ceil(newValue / 8f);
					if (newDivBy8 > oldDivBy8 && LevelController.Instance.missionController.CheckOldSize(newValue) && size % 8 != 0) {
						waiting = true;
						StartCoroutine(ErrouAMissaoEEstorou(collision.gameObject));
					} else {
						StartCoroutine(BiggerSmallAnim(collision.gameObject));
					}
				} else {
					LevelController.Instance.EatFraction(collision.gameObject, Vector2.zero);
					LevelController.Instance.soundController.PlayOnce(LevelController.Instance.soundController.eat, 0.5f);
					AddPart(value);
					if (nearMission) {
						StartCoroutine(CompleteMissionBigSmall());
					}
				}
			}
            // Uses size after AddPart. The coroutines started above never change size before this
            // line.
            LevelController.Instance.SetTimer(size);
            LevelController.Instance.scoreController.SetValue(size);
        }

		// When the piece completes the mission and the total lands on a multiple of 8, CheckEmpty
		// waits 2 s. Invoke finds the method by its name string, so renaming CheckEmpty breaks
		// this call.
		if (nearMission) {
			if (size % 8 == 0) {
				Invoke("CheckEmpty", 2f);
			} else {
				CheckEmpty();
			}
		} else {
            CheckEmpty();
		}
    }

	/// <summary>
	/// Shows the empty markers only while nothing of the current mission has been collected
	/// (relativeSize is 0), and places them behind the last part. Hard uses offsets Count-3 and
	/// Count-4, one cell further back than Update's Count-2-n. It therefore needs path.Count of at
	/// least parts.Count + 4 when both markers are shown.
	/// </summary>
	public void CheckEmpty() {
		if (LevelController.Instance.difficulty == LevelController.Difficulty.Hard) {
			int mission = LevelController.Instance.missionController.mission;
			int relativeSize = size - LevelController.Instance.missionController.startValue;
			if (mission <= 8) {
				if (relativeSize == 0) {
					empty1Spr.sortingOrder = 4;
					GridNode g = path[path.Count - 3 - parts.Count];
					empty1.transform.position = new Vector3(g.x, g.y, 0f);
				} else {
					empty1Spr.sortingOrder = -500;
				}
				empty2Spr.sortingOrder = -500;
			}
			// Above 8, empty1 stays visible until more than 8 has been collected, and empty2 only
			// while relativeSize is 0.
			if (mission > 8) {
				if (relativeSize == 0) {
					empty1Spr.sortingOrder = 4;
					empty2Spr.sortingOrder = 4;
					GridNode g = path[path.Count - 3 - parts.Count];
					empty1.transform.position = new Vector3(g.x, g.y, 0f);
					g = path[path.Count - 4 - parts.Count];
					empty2.transform.position = new Vector3(g.x, g.y, 0f);
				} else if (relativeSize <= 8) {
					empty1Spr.sortingOrder = 4;
					empty2Spr.sortingOrder = -500;
					GridNode g = path[path.Count - 3 - parts.Count];
					empty1.transform.position = new Vector3(g.x, g.y, 0f);
				} else {
					empty1Spr.sortingOrder = -500;
					empty2Spr.sortingOrder = -500;
				}
			}
		} else {
			if (size - LevelController.Instance.missionController.startValue == 0) {
				empty1Spr.sortingOrder = 4;
				if (LevelController.Instance.difficulty == LevelController.Difficulty.Easy) {
					// The second Easy sprite uses order 0 rather than 4 when shown.
					empty1Spr2.sortingOrder = 0;
				}
                GridNode g = path[path.Count - 2 - parts.Count];
                Debug.Log(string.Format("{0}, {1}", g.x, g.y));
                empty1.transform.position = new Vector3(g.x, g.y, 0f);
                // The position is set directly and also passed to Move, so the marker's own
                // movement target matches the new cell.
                empty1.GetComponent<FractionSPRCtrl>().Move(g.x, g.y);
            } else {
				empty1Spr.sortingOrder = -500;
				if (LevelController.Instance.difficulty == LevelController.Difficulty.Easy) {
					empty1Spr2.sortingOrder = -500;
				}
			}
		}
	}

    /// <summary>
    /// Full parts (value 8) are never removed. Otherwise their value is taken off size, the
    /// explosion starts, and lastPart moves to the new last entry or null. lastPart must not be
    /// null when this is called.
    /// </summary>
    public void ClearLastPart() {
        if (lastPart.value == 8) {
            return;
        }
        size -= lastPart.value;
        lastPart.StartExplosion();
        parts.RemoveAt(parts.Count - 1);
        lastPart = (parts.Count == 0) ? null : parts[parts.Count - 1];
        LevelController.Instance.missionController.UpdateMTotal(size);
    }

    public void AddPart(int value) {
        size += value;
        if (lastPart == null) {
            // The first part spawns on path[Count-2], the cell Update assigns to parts[0].
            GridNode g = path[path.Count - 2];
            GameObject part = Instantiate(partPrefab, new Vector3(
                g.x, g.y, 0
                ), Quaternion.identity);
            lastPart = part.GetComponent<SnakePart>();
            // Adds to the prefab's starting value. SetValue indexes sprites by value - 1, so the
            // result must be 1 to 8.
            lastPart.SetValue(lastPart.value + value);
            parts.Add(lastPart);
            if (lastPart.value == 8) lastPart.TurnFull();
            return;
        }

        if (lastPart.value + value > 8) {
            int remainder = lastPart.value + value - 8;
            lastPart.SetValue(8);
            lastPart.TurnFull();
            // parts.Count is read before the Add, so the new part spawns on the cell Update will
            // give it.
            GridNode g = path[path.Count - 2 - parts.Count];
            GameObject part = Instantiate(partPrefab, new Vector3(
                g.x, g.y, 0
                ), Quaternion.identity);
            lastPart = part.GetComponent<SnakePart>();
            lastPart.SetValue(lastPart.value + remainder);
            parts.Add(lastPart);
        }
        else {
            lastPart.SetValue(lastPart.value + value);
        }
        if (lastPart.value == 8) lastPart.TurnFull();
    }

    /// <summary>
    /// Without the flag, the rewind plays Crash instead of Explode.
    /// </summary>
    public void MoveBack(int number) {
        MoveBack(number, false);
    }
    public void MoveBack(int number, bool byEnemy) {
        StartCoroutine(GoingBack(number, byEnemy));
    }

	/// <summary>
	/// Pulses lastPart twice. Its scale rises to about 1.25 times the start over 0.25 s and falls
	/// back, twice, then is reset exactly to the starting scale. Each loop pass waits one frame.
	/// </summary>
	public IEnumerator CompleteMissionBigSmall() {
		Vector3 startPartScale = lastPart.transform.localScale;

		float animEffTimer = 0f;

		while (animEffTimer < 0.25f) {
			animEffTimer += Time.deltaTime;
			lastPart.transform.localScale = startPartScale * (1 + animEffTimer);
			yield return new WaitForNextFrameUnit();
		}
		while (animEffTimer > 0f) {
			animEffTimer -= Time.deltaTime;
			lastPart.transform.localScale = startPartScale * (1 + animEffTimer);
			yield return new WaitForNextFrameUnit();
		}
		while (animEffTimer < 0.25f) {
			animEffTimer += Time.deltaTime;
			lastPart.transform.localScale = startPartScale * (1 + animEffTimer);
			yield return new WaitForNextFrameUnit();
		}
		while (animEffTimer > 0f) {
			animEffTimer -= Time.deltaTime;
			lastPart.transform.localScale = startPartScale * (1 + animEffTimer);
			yield return new WaitForNextFrameUnit();
		}
		lastPart.transform.localScale = startPartScale;
	}

	/// <summary>
	/// Rejection sequence: briefly shows the piece added to the last part, pulses it, then restores
	/// the value and sends the piece back out along the head's direction. The value is re-derived
	/// from the tag in the same way as OnTriggerEnter2D.
	/// </summary>
	public IEnumerator BiggerSmallAnim(GameObject piece) {
		int value = 0;
		switch (piece.tag) {
			case "Fraction1":
				value = 1;
				break;
			case "Fraction2":
				value = 2;
				break;
			case "Fraction4":
				value = 4;
				break;
			case "Fraction8":
				value = 8;
				break;
		}

		// Kept so the preview can be undone after the pulse.
		int oldValue = lastPart.value;
		if (value != 8) {
			lastPart.SetValue(lastPart.value + value);
		}

		// The piece is hidden and movement frozen during the pulse.
		stopping = true;
		piece.SetActive(false);

		// When size is a multiple of 8, the pulse plays on empty1 instead of lastPart.
		if (size % 8 != 0) {
			Vector3 startPartScale = lastPart.transform.localScale;

			float animEffTimer = 0f;

			while (animEffTimer < 0.25f) {
				animEffTimer += Time.deltaTime;
				lastPart.transform.localScale = startPartScale * (1 + animEffTimer);
				yield return new WaitForNextFrameUnit();
			}
			while (animEffTimer > 0f) {
				animEffTimer -= Time.deltaTime;
				lastPart.transform.localScale = startPartScale * (1 + animEffTimer);
				yield return new WaitForNextFrameUnit();
			}
			while (animEffTimer < 0.25f) {
				animEffTimer += Time.deltaTime;
				lastPart.transform.localScale = startPartScale * (1 + animEffTimer);
				yield return new WaitForNextFrameUnit();
			}
			while (animEffTimer > 0f) {
				animEffTimer -= Time.deltaTime;
				lastPart.transform.localScale = startPartScale * (1 + animEffTimer);
				yield return new WaitForNextFrameUnit();
			}
			lastPart.transform.localScale = startPartScale;
		} else {
			Vector3 startPartScale = empty1.transform.localScale;

			float animEffTimer = 0f;

			while (animEffTimer < 0.25f) {
				animEffTimer += Time.deltaTime;
				empty1.transform.localScale = startPartScale * (1 + animEffTimer);
				yield return new WaitForNextFrameUnit();
			}
			while (animEffTimer > 0f) {
				animEffTimer -= Time.deltaTime;
				empty1.transform.localScale = startPartScale * (1 + animEffTimer);
				yield return new WaitForNextFrameUnit();
			}
			while (animEffTimer < 0.25f) {
				animEffTimer += Time.deltaTime;
				empty1.transform.localScale = startPartScale * (1 + animEffTimer);
				yield return new WaitForNextFrameUnit();
			}
			while (animEffTimer > 0f) {
				animEffTimer -= Time.deltaTime;
				empty1.transform.localScale = startPartScale * (1 + animEffTimer);
				yield return new WaitForNextFrameUnit();
			}
			empty1.transform.localScale = startPartScale;
		}

		piece.SetActive(true);

		// Unlike the accepted case, EatFraction receives the head's direction vector instead of
		// Vector2.zero.
		animator.SetTrigger("Spit");
		lastPart.SetValue(oldValue);
		LevelController.Instance.soundController.PlayOnce(LevelController.Instance.soundController.rejectPiece, 0.5f);
		LevelController.Instance.EatFraction(piece, GetV2BasedOnDirection(headDirection));

		// Movement stays frozen for 2 s after the spit before stopping clears.
		yield return new WaitForSeconds(2f);

		stopping = false;
    }

	/// <summary>
	/// Burst sequence, started with waiting already set by the caller. It hides the piece, waits
	/// 0.5 s, removes the last part through ClearLastPart (which does nothing if that part is
	/// full), rebuilds the board, costs a life, and passes the piece to EatFraction.
	/// </summary>
	public IEnumerator ErrouAMissaoEEstorou(GameObject other) {
		stopping = true;
		other.SetActive(false);

		yield return new WaitForSeconds(0.5f);

		// Read before ClearLastPart destroys the part; used below to place both markers.
		Vector3 pos = lastPart.transform.position;
		ClearLastPart();
		LevelController.Instance.SetupBoard();
		LevelController.Instance.livesController.LoseLife(false);
		LevelController.Instance.soundController.PlayOnce(LevelController.Instance.soundController.estorou, 0.5f);
		LevelController.Instance.EatFraction(other, Vector2.zero);

		// These branches match CheckEmpty's; keep both in step when editing.
		if (LevelController.Instance.difficulty == LevelController.Difficulty.Hard) {
			int mission = LevelController.Instance.missionController.mission;
			int relativeSize = size - LevelController.Instance.missionController.startValue;
			if (mission <= 8) {
				if (relativeSize == 0) {
					empty1Spr.sortingOrder = 4;
					GridNode g = path[path.Count - 3 - parts.Count];
					empty1.transform.position = new Vector3(g.x, g.y, 0f);
				} else {
					empty1Spr.sortingOrder = -500;
				}
				empty2Spr.sortingOrder = -500;
			}
			if (mission > 8) {
				if (relativeSize == 0) {
					empty1Spr.sortingOrder = 4;
					empty2Spr.sortingOrder = 4;
					GridNode g = path[path.Count - 3 - parts.Count];
					empty1.transform.position = new Vector3(g.x, g.y, 0f);
					g = path[path.Count - 4 - parts.Count];
					empty2.transform.position = new Vector3(g.x, g.y, 0f);
				} else if (relativeSize <= 8) {
					empty1Spr.sortingOrder = 4;
					empty2Spr.sortingOrder = -500;
					GridNode g = path[path.Count - 3 - parts.Count];
					empty1.transform.position = new Vector3(g.x, g.y, 0f);
				} else {
					empty1Spr.sortingOrder = -500;
					empty2Spr.sortingOrder = -500;
				}
			}
		} else {
			if (size - LevelController.Instance.missionController.startValue == 0) {
				empty1Spr.sortingOrder = 4;
				if (LevelController.Instance.difficulty == LevelController.Difficulty.Easy) {
					empty1Spr2.sortingOrder = 0;
				}
                GridNode g = path[path.Count - 2 - parts.Count];
                Debug.Log(string.Format("{0}, {1}", g.x, g.y));
                empty1.transform.position = new Vector3(g.x, g.y, 0f);
                empty1.GetComponent<FractionSPRCtrl>().Move(g.x, g.y);
            } else {
				empty1Spr.sortingOrder = -500;
				if (LevelController.Instance.difficulty == LevelController.Difficulty.Easy) {
					empty1Spr2.sortingOrder = -500;
				}
			}
		}
		// This overrides the marker positions set just above, putting both markers where the
		// removed part was.
		empty1.transform.position = pos;
		empty2.transform.position = pos;

		// stopping clears after 2.5 s, but waiting stays set until the next input.
		yield return new WaitForSeconds(2.5f);
		stopping = false;

		LevelController.Instance.scoreController.SetValue(LevelController.Instance.snake.size);
	}

    /// <summary>
    /// Rewinds after a hit. With no lives left, it plays Die and sets waiting without rewinding or
    /// setting stopping. Otherwise, after a 0.5 s animation it drops `number` entries from the end
    /// of path, sends the head to the new last entry, and moves the parts with the same Count-2-i
    /// mapping as Update. For example, with path.Count 10 and number 1, the count drops to 9, the
    /// head goes to index 8 and part 0 to index 7. path needs more than number + parts.Count + 1
    /// entries.
    /// </summary>
    public IEnumerator GoingBack(int number, bool byEnemy) {
        if (LevelController.Instance.livesController.currentLives == 0) {
            animator.SetTrigger("Die");
            waiting = true;
			
            yield return null;
		} else {
			waiting = true;
			stopping = true;
            if (byEnemy) {
                animator.SetTrigger("Explode");
            }
            else {
                animator.SetTrigger("Crash");
            }

            yield return new WaitForSeconds(0.5f);
            // From here Update pins the heading to lastHeadDirection until goingBack clears 0.5 s
            // later. waiting stays set until the player gives input.
            goingBack = true;
			stopping = false;
			for (int i = 0; i < number; i++) {
                path.RemoveAt(path.Count - 1);
            }
            GridNode g = path[path.Count - 1];
            sprite.transform.eulerAngles = new Vector3(0, 0, (int)headDirection * 90);
            StartCoroutine(LevelController.Instance.MovePlayerSmooth(new Vector3(g.x, g.y, 0), false));

            for (int i = 0; i < parts.Count; i++) {
                GridNode g2 = path[path.Count - 2 - i];
                parts[i].Move(g2.x, g2.y);
            }
    
            yield return new WaitForSeconds(0.5f);
            goingBack = false;
        }
	}
}
