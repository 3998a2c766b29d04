/*
 * Presents one card unit on screen: attack and health badges with ability icons, floating
 * health-change numbers, movement tweens, attack animations with optional projectiles, and
 * overlays for a shield, a countdown timer and a spell marker. In the editor, OnValidate loads
 * icon sprites from Resources and wires the badge images under the base canvas, leaving them
 * hidden until SetAttack and SetHp turn them on. Each stat setter records a base value, and later
 * additions compare the running value against it to pick the base, above-base or below-base text
 * color. Moves and attack sequences are returned as UniRx observables so callers can chain them,
 * and SetStartingParameters must run before any move. Ability icons in each badge row share a
 * counter, and once it reaches four they collapse into one combined icon.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace Cards.Visualization
{
	public class UnitVisualizationController : MonoBehaviour
	{
		/// <summary>
		/// Horizontal speed in world units per second for Direct projectiles; the sign comes from
		/// the side the target is on.
		/// </summary>
		private const float DEFAULT_PROJECTILE_SPEED = 40f;
		/// <summary>
		/// Used both as the animator's speed parameter and as the divisor that shortens fixed
		/// special-animation waits when fast mode is on.
		/// </summary>
		private const float HIGH_ANIMATIONS_SPEED = 1.5f;
		private const float UnitAsHeroOffset = 0.41f;

		/// <summary>
		/// A matching entry decides whether a special attack keeps its own trigger or falls back to
		/// Attack, and a non-zero clipEnding gives that animation a fixed wait instead of waiting
		/// for a state exit.
		/// </summary>
		[SerializeField] private UnitSpecialAnimationData[] _specialAnimationData;
		
		[SerializeField] private Animator _animator = default;
		[SerializeField] private GameObject _scaledObject = default;
		[SerializeField] private GameObject _baseCanvas = default;
		/// <summary>
		/// Hidden references are filled by OnValidate from the base canvas hierarchy, not assigned
		/// by hand.
		/// </summary>
		[SerializeField, HideInInspector] private TextMeshProUGUI _hpText = default;
		[SerializeField, HideInInspector] private TextMeshProUGUI _attackText = default;

		[SerializeField] private ProjectileData projectileData = default;

		/// <summary>
		/// Objects meant to stay in place while the unit moves; SetStartingParameters snapshots
		/// their world positions and every move frame writes them back.
		/// </summary>
		[SerializeField] private GameObject[] _additionalStaticObjects;
		private Vector3[] _additionalStaticObjectsPositions;

		private FiveSecTimer _fiveSecTimer = default;
		private GameObject _spellTarget = default;
		private GameObject _currentProjectile = default;
		private GameObject _divineShield = default;

		/// <summary>
		/// Base and current stat pairs: the base is set by SetHp/SetAttack, and the current value
		/// drifts through AddHp/AddAttack and is compared with the base for text color.
		/// </summary>
		private int _baseHp = default;
		private int _hp = default;
		private int _baseAttack = default;
		private int _attack = default;
		/// <summary>
		/// Tween state shared with the per-frame callback in MoveUnitObservable; a move started
		/// before an earlier one finishes overwrites these, and any running callback then reads the
		/// newer values.
		/// </summary>
		private float _startMoveTime = default;
		private float _moveTime = default;
		private int _level;

		[SerializeField] private Color _baseColor = Color.white;
		[SerializeField] private Color _aboveBaseColor = new Color(118f / 255, 223f / 255, 166f / 255, 1f);
		[SerializeField] private Color _belowBaseColor = new Color(1f, 159f / 255, 159f / 255, 1f);

		private float _moveSource = default;
		private float _moveTarget = default;
		[SerializeField, HideInInspector] private Sprite _heartSprite = default;
		[SerializeField, HideInInspector] private Sprite _blockSprite = default;
		[SerializeField, HideInInspector] private Sprite _thornsSprite = default;
		[SerializeField, HideInInspector] private Sprite _megaHeartSprite = default;
		[SerializeField, HideInInspector] private Sprite _meleeSprite = default;
		[SerializeField, HideInInspector] private Sprite _rangedSprite = default;
		[SerializeField, HideInInspector] private Sprite _poisonSprite = default;
		[SerializeField, HideInInspector] private Sprite _splashOrPierceSprite = default;
		[SerializeField, HideInInspector] private Sprite _vampirismSprite = default;
		[SerializeField, HideInInspector] private Sprite _megaMeleeSprite = default;
		[SerializeField, HideInInspector] private Sprite _megaRangedSprite = default;
		[SerializeField, HideInInspector] private Image _hpImage = default;
		[SerializeField, HideInInspector] private Image _blockImage = default;
		[SerializeField, HideInInspector] private Image _thornsImage = default;
		[SerializeField, HideInInspector] private Image _megaHeart = default;
		[SerializeField, HideInInspector] private Image _attackImage = default;
		[SerializeField, HideInInspector] private Image _poisonImage = default;
		[SerializeField, HideInInspector] private Image _splashOrPierceImage = default;
		[SerializeField, HideInInspector] private Image _vampirismImage = default;
		[SerializeField, HideInInspector] private Image _megaAttack = default;
		[SerializeField, HideInInspector] private bool _doubleAttack = default;
		
		/// <summary>
		/// Pool of floating health-change texts reused by ShowHpChange; it grows when every entry
		/// is still fading and never shrinks.
		/// </summary>
		private List<TextFader> _damageTexts = new List<TextFader>();

		/// <summary>
		/// Counters of active ability icons in the attack and health rows; reaching _maxEffects
		/// swaps the individual icons for the combined one.
		/// </summary>
		private int _attackEffectsCount = 0;
		private int _hpEffectsCount = 0;
		private int _maxEffects = 4;
		/// <summary>
		/// Chooses projectile facing: player-one units keep identity rotation, others are turned
		/// 180 degrees about Y.
		/// </summary>
		private bool _player1Unit = true;
		private float _animationsSpeed = 1f;

		public bool Player1Unit { set { _player1Unit = value; } }

		private void OnValidate()
		{
			// Runs in the editor on load and on every inspector change, so each lookup below finds
			// children by name and adds a SimplePopup only when one is missing, which keeps
			// repeated validation from stacking components.
			_heartSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/heart").GetComponent<SpriteRenderer>().sprite;
			_blockSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/block").GetComponent<SpriteRenderer>().sprite;
			_thornsSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/thorns").GetComponent<SpriteRenderer>().sprite;
			_megaHeartSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/megaHeart").GetComponent<SpriteRenderer>().sprite;
			_meleeSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/melee").GetComponent<SpriteRenderer>().sprite;
			_rangedSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/ranged").GetComponent<SpriteRenderer>().sprite;
			_poisonSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/poison").GetComponent<SpriteRenderer>().sprite;
			_splashOrPierceSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/splashOrPierce").GetComponent<SpriteRenderer>().sprite;
			_vampirismSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/vampirism").GetComponent<SpriteRenderer>().sprite;
			_megaMeleeSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/megaMelee").GetComponent<SpriteRenderer>().sprite;
			_megaRangedSprite = Resources.Load<GameObject>("Units/_iconsPrefabs/megaRanged").GetComponent<SpriteRenderer>().sprite;

			// Health row layout: HpLayer_0 is thorns, HpLayer_1 is block and HpLayer_3 is the
			// combined icon; index 2 is never looked up.
			Transform hpTransform = _baseCanvas.transform.Find("HpImage");
			if(hpTransform != null)
			{
				if(hpTransform.gameObject.GetComponent<SimplePopup>() == null)
				{
					hpTransform.gameObject.AddComponent<SimplePopup>();
				}
				
				_hpText = hpTransform.Find("HpText").GetComponent<TextMeshProUGUI>();

				_hpImage = hpTransform.GetComponent<Image>();
				_hpImage.sprite = _heartSprite;
				_hpImage.gameObject.SetActive(false);
			
				Transform layersTransform = _baseCanvas.transform.Find("HpLayers");
				_thornsImage = layersTransform.Find($"HpLayer_{0}").GetComponent<Image>();
				_blockImage = layersTransform.Find($"HpLayer_{1}").GetComponent<Image>();
				_megaHeart = layersTransform.Find($"HpLayer_{3}").GetComponent<Image>();
				
				_thornsImage.sprite = _thornsSprite;
				_blockImage.sprite = _blockSprite;
				_megaHeart.sprite = _megaHeartSprite;

				if(_thornsImage.gameObject.GetComponent<SimplePopup>() == null)
				{
					_thornsImage.gameObject.AddComponent<SimplePopup>();
				}
				if(_blockImage.gameObject.GetComponent<SimplePopup>() == null)
				{
					_blockImage.gameObject.AddComponent<SimplePopup>();
				}
				if(_megaHeart.gameObject.GetComponent<SimplePopup>() == null)
				{
					_megaHeart.gameObject.AddComponent<SimplePopup>();
				}

				_thornsImage.gameObject.SetActive(false);
				_blockImage.gameObject.SetActive(false);
				_megaHeart.gameObject.SetActive(false);
			}

			Transform attackTransform = _baseCanvas.transform.Find("AttackImage");
			if(attackTransform != null)
			{
				if(attackTransform.gameObject.GetComponent<SimplePopup>() == null)
				{
					attackTransform.gameObject.AddComponent<SimplePopup>();
				}
				
				attackTransform.Find("AttackText").GetComponent<RectTransform>().sizeDelta = new Vector2(90, 30);
				_attackText = attackTransform.Find("AttackText").GetComponent<TextMeshProUGUI>();

				_attackImage = attackTransform.GetComponent<Image>();
				_attackImage.gameObject.SetActive(false);
				
				Transform layersTransform = _baseCanvas.transform.Find("AttackLayers");
				_poisonImage = layersTransform.Find($"AttackLayer_{0}").GetComponent<Image>();
				_splashOrPierceImage = layersTransform.Find($"AttackLayer_{1}").GetComponent<Image>();
				// The vampirism layer is found by its own name, while the other attack layers use
				// AttackLayer_ indices.
				_vampirismImage = layersTransform.Find($"_vampirismImage").GetComponent<Image>();
				_megaAttack = layersTransform.Find($"AttackLayer_{3}").GetComponent<Image>();
				
				// The combined attack icon gets no sprite here; SetAttackImage picks the melee or
				// ranged version when the attack is set.
				_poisonImage.sprite = _poisonSprite;
				_splashOrPierceImage.sprite = _splashOrPierceSprite;
				_vampirismImage.sprite = _vampirismSprite;

				if(_poisonImage.gameObject.GetComponent<SimplePopup>() == null)
				{
					_poisonImage.gameObject.AddComponent<SimplePopup>();
				}
				if(_splashOrPierceImage.gameObject.GetComponent<SimplePopup>() == null)
				{
					_splashOrPierceImage.gameObject.AddComponent<SimplePopup>();
				}
				if(_vampirismImage.gameObject.GetComponent<SimplePopup>() == null)
				{
					_vampirismImage.gameObject.AddComponent<SimplePopup>();
				}
				if(_megaAttack.gameObject.GetComponent<SimplePopup>() == null)
				{
					_megaAttack.gameObject.AddComponent<SimplePopup>();
				}

				_poisonImage.gameObject.SetActive(false);
				_splashOrPierceImage.gameObject.SetActive(false);
				_vampirismImage.gameObject.SetActive(false);
				_megaAttack.gameObject.SetActive(false);
			}
		}

		private void Start()
		{
			// Replaces the serialized animator with the first one found on this object or its
			// children, and clears the double-attack flag so only AddAttackImage turns it on at
			// runtime.
			_animator = GetComponentInChildren<Animator>();
			_doubleAttack = false;
		}

		public void SetUnitAsHero()
		{
			// Offsets are added, not assigned, so a second call lifts the unit and its canvas
			// again; only the health badge and its three layers are resized to 20x20 at scale
			// 0.07, and attack badges are left as they are.
			gameObject.transform.localPosition += new Vector3(0f, UnitAsHeroOffset, 0f);
			_baseCanvas.transform.localPosition += new Vector3(0f, 0.49f, 0f);

			//Update canvas stats text position and size
			_hpImage.GetComponent<RectTransform>().sizeDelta = new Vector2(20f, 20f);
			_hpImage.transform.localPosition = new Vector3(0f, 2f, 0f);
			_hpImage.transform.localScale = new Vector3(0.07f, 0.07f, 0.07f);
			
			_thornsImage.GetComponent<RectTransform>().sizeDelta = new Vector2(20f, 20f);
			_thornsImage.transform.localPosition = new Vector3(0f, 2f, 0f);
			_thornsImage.transform.localScale = new Vector3(0.07f, 0.07f, 0.07f);
			
			_blockImage.GetComponent<RectTransform>().sizeDelta = new Vector2(20f, 20f);
			_blockImage.transform.localPosition = new Vector3(0f, 2f, 0f);
			_blockImage.transform.localScale = new Vector3(0.07f, 0.07f, 0.07f);
			
			_megaHeart.GetComponent<RectTransform>().sizeDelta = new Vector2(20f, 20f);
			_megaHeart.transform.localPosition = new Vector3(0f, 2f, 0f);
			_megaHeart.transform.localScale = new Vector3(0.07f, 0.07f, 0.07f);
		}

		public void SetStartingParameters()
		{
			// Must run before any move, because the move callback indexes this array for every
			// additional object; objects added to the list afterwards have no stored position.
			_additionalStaticObjectsPositions = new Vector3[_additionalStaticObjects.Length];
			for (int i = 0; i < _additionalStaticObjects.Length; i++)
			{
				_additionalStaticObjectsPositions[i] = _additionalStaticObjects[i].transform.position; 
			}
		}
		
		public void MoveUnit(float moveTarget, float time)
		{
			// Fire-and-forget forward move; AddTo disposes the subscription when this component's
			// GameObject is destroyed.
			MoveUnitObservable(moveTarget, time, true)
				.Subscribe()
				.AddTo(this);
		}

		public IObservable<long> MoveUnitObservable(float moveTarget,float time, bool forward)
		{
			// These assignments and the z shift below happen when the method is called, not when
			// the result is subscribed. A forward move pulls the unit 0.2 toward the camera right
			// away, and a backward move pushes it 0.2 back only at the end, so a forward move
			// followed by a backward one restores z.
			_startMoveTime = Time.realtimeSinceStartup;
			_moveTime = time;
			_moveSource = transform.position.x;
			_moveTarget = moveTarget;
			
			transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - (forward ? 0.2f : 0f));
			return Observable.EveryUpdate()
				.Do(x =>
				{
					// Uses real time since startup, so the tween ignores Time.timeScale; elapsed
					// time, source x, target x and duration are passed to the easing function.
					transform.position = new Vector3(EasingFunction.ExpoEaseInOut(Time.realtimeSinceStartup - _startMoveTime, _moveSource, _moveTarget, _moveTime),
						transform.position.y, transform.position.z);
					
					// Writes each additional object back to its captured world position every
					// frame so it appears to stay put while the unit travels.
					for (int i = 0; i < _additionalStaticObjects.Length; i++)
					{
						_additionalStaticObjects[i].transform.position = _additionalStaticObjectsPositions[i];
					}
				})
				.Take(TimeSpan.FromSeconds(_moveTime))
				.Last()
				.Do(_ => transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + (!forward ? 0.2f : 0f)));
		}

		public IObservable<long> WaitForAnimationAndMoveUnitObservable(float moveTarget,float time)
		{
			// When the base layer is already in Idle the backward move starts at once; otherwise
			// it waits for the first state exit reported by the animator's
			// ObservableStateMachineTrigger.
			if(_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("Idle"))
				return MoveUnitObservable(moveTarget, time, false);
			
			// MoveUnitObservable is called only when the state exits, so its start time and source x
			// are recorded then.
			return _animator.GetBehaviour<ObservableStateMachineTrigger>().OnStateExitAsObservable()
				.First()
				.ContinueWith(_ => MoveUnitObservable(moveTarget, time, false));
		}

		public IObservable<Unit> StartSpecialAnimationObservable(UnitAnimationState unitAnimation, Vector3 targetPosition = default(Vector3))
		{
			// Without an animator the sequence completes immediately and no trigger fires or
			// projectile spawns.
			if (_animator == null)
			{
				return Observable.ReturnUnit();
			}

			// A value of -1 means no fixed duration, so the sequence waits for a state exit
			// instead.
			float attackTime = -1f;
			if(unitAnimation ==UnitAnimationState.SpecialAttack1 || unitAnimation ==UnitAnimationState.SpecialAttack2)
			{
				bool specialAttackFound = false;
				for (int i = 0; i < _specialAnimationData.Length; i++)
				{
					if(_specialAnimationData[i].animationState == unitAnimation)
					{
						specialAttackFound = true;
						break;
					}
				}

				// A special attack with no entry in _specialAnimationData falls back to Attack, so
				// both the trigger and the duration lookup below use Attack.
				if(specialAttackFound == false)
				{
					unitAnimation = UnitAnimationState.Attack;
				}
			}
			
			// Duration is clipEnding divided by the speed multiplier, and the last matching
			// non-zero entry wins; for example a 0.9 s ending at 1.5x speed waits 0.6 s.
			for(int i = 0; i < _specialAnimationData.Length; i++)
			{
				if(_specialAnimationData[i].animationState == unitAnimation && _specialAnimationData[i].clipEnding != 0f)
				{
					attackTime = _specialAnimationData[i].clipEnding / _animationsSpeed;
				}
			}

			// The trigger is deferred into the observable, so nothing plays until the caller
			// subscribes.
			IObservable<Unit> attack = Observable.ReturnUnit().Do(_ =>
			{
				 StartSpecialAnimation(unitAnimation);
			});
			if(attackTime <= 0)
			{
				// Waits five frames after setting the trigger before listening for the next state
				// exit, giving the animator time to act on the trigger first.
				attack = attack.ContinueWith(Observable.TimerFrame(5))
				.ContinueWith(_animator.GetBehaviour<ObservableStateMachineTrigger>().OnStateExitAsObservable().First().AsUnitObservable());
			}
			else
			{
				attack = attack.ContinueWith(Observable.Timer(TimeSpan.FromSeconds(attackTime))
						.First()
						.AsUnitObservable());
			}

			if(unitAnimation == UnitAnimationState.Attack ||
				unitAnimation == UnitAnimationState.SpecialAttack1 ||
				unitAnimation == UnitAnimationState.SpecialAttack2)
			{
				// A target at exactly Vector3.zero counts as no target, which is also the default
				// argument, so no projectile is fired.
				if(projectileData.trajectory != ProjectileTrajectory.None &&
					projectileData.projectileObject != null &&
					targetPosition != Vector3.zero)
				{
					// +1 when the target lies to the right of the unit, -1 otherwise; this mirrors
					// both the launch offset and the Direct velocity.
					int direction = (targetPosition - transform.position).x > 0 ? 1 : -1;

					// Direct shots fly flat at 40 units per second; other trajectories ask
					// SimpleBallistic for a launch velocity using 30 and the projectile's
					// Rigidbody2D gravity scale.
					Vector3 velocity = projectileData.trajectory == ProjectileTrajectory.Direct ?
						new Vector3(direction * DEFAULT_PROJECTILE_SPEED, 0f, 0f) :
						SimpleBallistic.GetBallisticVelocity(transform.position, targetPosition, 30f, projectileData.projectileObject.GetComponent<Rigidbody2D>().gravityScale);

					// The projectile spawns as a child of the unit only after the animation wait
					// ends, and is destroyed after its horizontal distance divided by horizontal
					// speed; for example 8 units at 40 per second gives 0.2 s. The single
					// _currentProjectile field is shared by every attack sequence.
					return attack.Do(_ =>
					{
						_currentProjectile = Instantiate(projectileData.projectileObject,transform);
						_currentProjectile.transform.localPosition = new Vector3(projectileData.projectileStartPos.x * direction, projectileData.projectileStartPos.y);

						var rotation = _player1Unit ? Quaternion.identity : Quaternion.Euler(0, 180f, 0);
						_currentProjectile.transform.localRotation = rotation;
						
						_currentProjectile.GetComponent<Rigidbody2D>().velocity = velocity;
					})
					.SelectMany(_ => Observable.Timer(TimeSpan.FromSeconds(Mathf.Abs((_currentProjectile.transform.position.x - targetPosition.x) / velocity.x))))
					.Do(_ =>
					{
						Destroy(_currentProjectile);
					})
					.AsUnitObservable();
				}
			}
			return attack;
		}
		
		public void StartSpecialAnimation(UnitAnimationState unitAnimation, Vector3 targetPosition = default)
		{
			if (_animator == null)
			{
				return;
			}

			// The trigger name is the enum name plus "Trigger", so Attack becomes "AttackTrigger";
			// the animator needs a parameter with that exact name.
			_animator.SetTrigger(unitAnimation.ToString() + "Trigger");
		}

		public void ShowBaseCanvas()
		{
			_baseCanvas.SetActive(true);
		}

		public void HideBaseCanvas()
		{
			_baseCanvas.SetActive(false);
		}

		public void IncrZValue()
		{
			// Steps of 0.1 on z; an IncrZValue and a DecrZValue together restore the original
			// depth.
			Vector3 basePosition = gameObject.transform.position;
			basePosition.z += 0.1f;
			gameObject.transform.position = basePosition;
		}
		
		public void DecrZValue()
		{
			Vector3 basePosition = gameObject.transform.position;
			basePosition.z -= 0.1f;
			gameObject.transform.position = basePosition;
		}

		public void SetAttack(int attack, Model.UnitCombatType combatType = Model.UnitCombatType.Melee, Model.UnitAbilityType abilityType = Model.UnitAbilityType.AttackBonus)
		{
			// Returns early when OnValidate found no attack badge, which also skips icon setup.
			if(_attackText == null)
			{
				return;
			}

			SetAttackImage(combatType);
			// The default AttackBonus adds no icon because AddAttackImage only reacts to the
			// ability types it checks.
			AddAttackImage(abilityType);

			_attackImage.gameObject.SetActive(true);
			
			// Resets both base and current attack, so modifiers applied before this call are lost.
			// A negative attack leaves the text and color as they were.
			_baseAttack = attack;
			_attack = _baseAttack;

			if (_attack >= 0)
			{
				_attackText.color = _baseColor;
				_attackText.text = _attack.ToString();

				if (_doubleAttack)
				{
					// TextMeshPro rich text adds a smaller white "x2" after the number while the
					// additional-strike flag is set.
					_attackText.text += "<#ffffff><size=75%>x2</color>";
				}
			}
		}

		public void SetHp(int hp, Model.UnitAbilityType thornsAbility = Model.UnitAbilityType.HpBonus, Model.UnitAbilityType blockAbility = Model.UnitAbilityType.HpBonus)
		{
			// The HpBonus defaults add no icon; only Block and Thorns change the health row.
			AddHpImage(thornsAbility);
			AddHpImage(blockAbility);

			_hpImage.gameObject.SetActive(true);

			_baseHp = hp;
			_hp = _baseHp;
			
			// Zero or negative health leaves the previous text and color in place.
			if (hp > 0)
			{
				_hpText.color = _baseColor;
				_hpText.text = _hp.ToString();
			}
			
			// Forces a mesh rebuild so renderedWidth reflects the new text before it is compared
			// with the rect width.
			_hpText.ForceMeshUpdate(true);
			float textWidth = _hpText.renderedWidth; 
				
			_hpText.enableAutoSizing = true;
			RectTransform rectTransform = (RectTransform) _hpText.transform;

			if(rectTransform != null)
			{
				float rectWidth = rectTransform.sizeDelta.x;

				if(textWidth > rectWidth)
				{
					// Shrinks the font in proportion to the overflow; for example text 50 wide in
					// a 40 wide rect scales the font by 0.8. Text that already fits leaves the
					// font size unchanged.
					_hpText.fontSize *= (rectWidth / textWidth);
				}
			}
		}

		public void AddHp(int hp)
		{
			// The floating number is shown before the stored value changes, so it displays the
			// delta rather than the new total.
			ShowHpChange(hp);

			_hp += hp;

			if(_hp > 0)
			{
				// For example with a base of 5, health 3 uses the below-base color and 7 the
				// above-base color; at zero or below the text keeps its last positive value and
				// color.
				_hpText.color = _hp == _baseHp ? _baseColor : _baseHp > _hp ? _belowBaseColor : _aboveBaseColor;
				_hpText.text = _hp.ToString();
			}
		}

		public void ShowHpChange(int value)
		{
			// Creates the first fader lazily, then walks the pool to the first one not fading,
			// instantiating a new fader whenever every existing one is busy.
			if (_damageTexts.Count == 0)
			{
				GameObject damageTextGO = (GameObject) Instantiate(Resources.Load("UI/HpChangeText"));
				_damageTexts.Add(damageTextGO.GetComponent<TextFader>());
			}

			int i = 0;
			TextFader textFader = _damageTexts[0];
			while (textFader.IsFading)
			{
				i++;

				if (i >= _damageTexts.Count)
				{
					GameObject damageTextGO = (GameObject) Instantiate(Resources.Load("UI/HpChangeText"));
					_damageTexts.Add(damageTextGO.GetComponent<TextFader>());
				}

				textFader = _damageTexts[i];
			}

			// Zero counts as a loss here: it gets the below-base color and no plus sign. Alpha
			// starts at 0 so the fader can fade the text in.
			Color textColor = value > 0 ? _aboveBaseColor : _belowBaseColor;
			textColor.a = 0f;
			
			textFader.BaseColor = textColor;
			textFader.Text.text = (value > 0 ? "+" : string.Empty) + value;
			// Detaching and reattaching always puts the text last among the canvas children, so it
			// draws above the other canvas elements.
			textFader.transform.SetParent(null);
			textFader.transform.SetParent(_baseCanvas.transform);
			textFader.DoFade();
		}

		public void AddAttack(int attack)
		{
			if(_attackText == null)
			{
				return;
			}

			_attack += attack;
			
			// Color is chosen from the raw value while the text clamps negatives to "0", so an
			// attack pushed below zero shows "0" in the below-base color.
			_attackText.color = _attack == _baseAttack ? _baseColor : _baseAttack > _attack ? _belowBaseColor : _aboveBaseColor;
			_attackText.text = _attack >= 0 ? _attack.ToString() : "0";
			
			if (_doubleAttack)
			{
				_attackText.text += "<#ffffff><size=75%>x2</color>";
			}
		}

		public void SetLevel(int level)
		{
			_level = level;
		}

		public GameObject GetGameObject()
		{
			return gameObject;
		}

		public GameObject GetScaledObject()
		{
			// Falls back from the explicit scaled object to the animator's object, and to null
			// when neither is available.
			if (_scaledObject != null)
			{
				return _scaledObject;
			}
			if (_animator != null)
			{
				return _animator.gameObject;
			}
			return null;
		}

		public void SetDivineShield(GameObject shieldObj)
		{
			if (_divineShield != null)
			{
				// Any previous shield is destroyed immediately, so only one shield object is ever
				// referenced.
				DestroyImmediate(_divineShield);
			}
			_divineShield = shieldObj;
		}

		public void LoseDivineShield()
		{
			// Toggles every child of the shield, swapping which visuals are shown, then destroys
			// the whole shield after half a second.
			for (int i = 0; i < _divineShield.transform.childCount; i++)
			{
				Transform child = _divineShield.transform.GetChild(i);
				child.gameObject.SetActive(!child.gameObject.activeSelf);
			}
			Destroy(_divineShield, 0.5f);
		}

		public void AddHpImage(Model.UnitAbilityType abilityType)
		{
			GameObject effect = null;
			
			// Only Block and Thorns count; any other ability leaves the counter alone, but it
			// still re-applies the combined icon when the count is already at the limit.
			if (abilityType == Model.UnitAbilityType.Block)
			{
				_hpEffectsCount++;
				effect = _blockImage.gameObject;	
			}
			else if(abilityType == Model.UnitAbilityType.Thorns)
			{
				_hpEffectsCount++;
				effect = _thornsImage.gameObject;
			}

			// With four or more health abilities, both individual icons are hidden and the
			// combined icon is shown instead.
			if(_hpEffectsCount >= _maxEffects)
			{
				_blockImage.gameObject.SetActive(false);
				_thornsImage.gameObject.SetActive(false);
				_megaHeart.gameObject.SetActive(true);
			}
			else if (effect != null)
			{
				effect.SetActive(true);
			}
		} 

		public void RemoveHpImage(Model.UnitAbilityType abilityType)
		{
			GameObject effect = null;
			if (abilityType == Model.UnitAbilityType.Block)
			{
				_hpEffectsCount--;
				effect = _blockImage.gameObject;	
			}
			else if(abilityType == Model.UnitAbilityType.Thorns)
			{
				_hpEffectsCount--;
				effect = _thornsImage.gameObject;
			}

			// True when this removal brings the count from the limit down to one below it; the
			// combined icon is hidden and the row's other individual icon comes back, while the
			// removed one stays hidden.
			if(_hpEffectsCount + 1 == _maxEffects && effect != null)
			{
				_blockImage.gameObject.SetActive(!effect.Equals(_blockImage.gameObject));
				_thornsImage.gameObject.SetActive(!effect.Equals(_thornsImage.gameObject));
				_megaHeart.gameObject.SetActive(false);
			}
			else if (effect != null)
			{
				effect.SetActive(false);
			}
		}

		private void SetAttackImage(Model.UnitCombatType combatType)
		{
			// Combat types other than Melee and Ranged keep whatever sprites the badges already
			// have.
			if(combatType == Model.UnitCombatType.Melee)
			{
				_attackImage.sprite = _meleeSprite;
				_megaAttack.sprite = _megaMeleeSprite;
			}
			else if(combatType == Model.UnitCombatType.Ranged)
			{
				_attackImage.sprite = _rangedSprite;
				_megaAttack.sprite = _megaRangedSprite;
			}
		}

		public void AddAttackImage(Model.UnitAbilityType abilityType)
		{
			GameObject effect = null;
			
			// Piercing and splash share one icon and one counter slot; for example poison,
			// vampirism, splash and piercing together reach four and switch to the combined icon.
			if (abilityType == Model.UnitAbilityType.PiercingDamage ||
				abilityType == Model.UnitAbilityType.SplashDamage)
			{
				_attackEffectsCount++;
				effect = _splashOrPierceImage.gameObject;
			}
			else if(abilityType == Model.UnitAbilityType.PoisonAttack)
			{
				_attackEffectsCount++;
				effect = _poisonImage.gameObject;
			}
			else if (abilityType == Model.UnitAbilityType.Vampirism)
			{
				_attackEffectsCount++;
				effect = _vampirismImage.gameObject;
			}
			else if (abilityType == Model.UnitAbilityType.AdditionalStrike)
			{
				// Additional strike is not counted; it only sets the x2 flag and rewrites the
				// current attack text, showing "0" when attack is negative.
				_doubleAttack = true;

				_attackText.text = _attack >= 0 ? _attack + "<#ffffff><size=75%>x2</color>" : "0";
			}


			if(_attackEffectsCount >= _maxEffects)
			{
				_splashOrPierceImage.gameObject.SetActive(false);
				_poisonImage.gameObject.SetActive(false);
				_vampirismImage.gameObject.SetActive(false);
				_megaAttack.gameObject.SetActive(true);
			}
			else if (effect != null)
			{
				effect.SetActive(true);
			}
		}

		public void RemoveAttackImage(Model.UnitAbilityType abilityType)
		{
			GameObject effect = null;
			if (abilityType == Model.UnitAbilityType.PiercingDamage ||
				abilityType == Model.UnitAbilityType.SplashDamage)
			{
				_attackEffectsCount--;
				effect = _splashOrPierceImage.gameObject;
			}
			else if(abilityType == Model.UnitAbilityType.PoisonAttack)
			{
				_attackEffectsCount--;
				effect = _poisonImage.gameObject;
			}
			else if (abilityType == Model.UnitAbilityType.Vampirism)
			{
				_attackEffectsCount--;
				effect = _vampirismImage.gameObject;
			}
			else if (abilityType == Model.UnitAbilityType.AdditionalStrike)
			{
				_doubleAttack = false;

				_attackText.text = _attack >= 0 ? _attack.ToString() : "0";
			}
			

			// When the combined icon is showing and the count drops below the limit, the three
			// individual icons are restored except the one being removed.
			if(_megaAttack != null && _megaAttack.gameObject.activeSelf &&
				_attackEffectsCount < _maxEffects && effect != null)
			{
				_poisonImage.gameObject.SetActive(!effect.Equals(_poisonImage.gameObject));
				_splashOrPierceImage.gameObject.SetActive(!effect.Equals(_splashOrPierceImage.gameObject));
				_vampirismImage.gameObject.SetActive(!effect.Equals(_vampirismImage.gameObject));
				
				_megaAttack.gameObject.SetActive(false);
			}
			else if (effect != null)
			{
				effect.SetActive(false);
			}
		}


		public void ShowFiveSecTimer()
		{
			if (_fiveSecTimer == null)
			{
				// The timer is created once, parented to the base canvas at local position (0, 0,
				// -1), and restarted on every call.
				GameObject timerGO = (GameObject) Instantiate(Resources.Load("UI/FiveSecTimer"));
				timerGO.transform.parent = _baseCanvas.transform;
				timerGO.transform.localPosition = Vector3.back;
				_fiveSecTimer = timerGO.GetComponent<FiveSecTimer>();
			}
			_fiveSecTimer.StartTimer();
		}

		public void HideFiveSecTimer()
		{
			if (_fiveSecTimer != null)
			{
				_fiveSecTimer.gameObject.SetActive(false);
			}
		}

		public void ShowSpellTarget()
		{
			if (_spellTarget == null)
			{
				// The spell marker is instantiated once as a child of the unit and only toggled
				// afterwards.
				_spellTarget = (GameObject) Instantiate(Resources.Load("Other/SpellTargetSingleUnit"), transform);
			}
			_spellTarget.SetActive(true);
		}

		public void HideSpellTarget()
		{
			if (_spellTarget != null)
			{
				_spellTarget.SetActive(false);
			}
		}

		public void SetAnimationsSpeed(bool highSpeed)
		{
			// Keeps the animator speed parameter and the divisor used for fixed special-animation
			// waits in step, so timed waits still match the faster clips.
			_animator.SetFloat("AnimationsSpeed", highSpeed ? HIGH_ANIMATIONS_SPEED : 1f);
			_animationsSpeed = highSpeed ? HIGH_ANIMATIONS_SPEED : 1f;
		}
	}
}
