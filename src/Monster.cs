/*
 * Models one enemy on the map: its status flags, how it picks an action each turn, how it hurts
 * the player and what it leaves behind when it dies. A turn starts with DecideAction, which clears
 * isAttack and then either picks a breath, magic or melee attack or writes a target tile into
 * nextPosition through DecideMovePosition, Move and isMovable. ActTurn moves the monster there
 * only when no attack was chosen, and AttackPlayer resolves the chosen attackType. Both Attacked
 * and poison damage in DecideAction lead to Dead, which grants experience and rolls a drop or
 * gives back a stolen item.
 */
using System;
using UnityEngine;

namespace Metrogue
{
	[Serializable]
	public class Monster : ActiveTile
	{
		/// <summary>
		/// Key passed to MonsterData.get; monsterData looks the record up again on every access.
		/// </summary>
		public int monsterId;
		/// <summary>
		/// A monster that is not awake, or is asleep, takes no action in DecideAction and has an
		/// Agility of 0.
		/// </summary>
		public bool isAwake = false;
		public bool isSleep = false;
		public bool isSlow = false;
		public bool isFast = false;
		public bool isPoisoned = false;
		public bool isConfused = false;
		public bool isSealed = false;
		public bool isIdentified = false;
		/// <summary>
		/// Set by Attacked and consumed by Update in Normal mode, where it wakes the monster.
		/// </summary>
		public bool isAttacked = false;
		/// <summary>
		/// Set by PushAway so that the next DecideAction returns at once and is then cleared.
		/// </summary>
		public bool isDisturbed = false;
		public bool isDead = false;
		/// <summary>
		/// Reset in Dead and counted up once per Update while the death fade runs.
		/// </summary>
		public int deadFrame = 0;
		/// <summary>
		/// True when this turn's action is an attack; ActTurn skips the move when it is set.
		/// </summary>
		public bool isAttack = false;
		/// <summary>
		/// Reset to Physical at the start of each DecideAction; its integer value indexes
		/// attackColorList and attackNameList, which both have nine entries.
		/// </summary>
		public AttackType attackType = AttackType.Physical;
		public int attackFrame = 0;
		/// <summary>
		/// Target tile written by DecideMovePosition or PushAway; ActTurn copies it into
		/// mapPosition.
		/// </summary>
		public IVector2 nextPosition;
		/// <summary>
		/// Counts DecideAction calls that reach the movement step; a slowed monster moves only on
		/// some of these counts.
		/// </summary>
		public int moveFrame = 0;
		/// <summary>
		/// At most one item taken from the player; a thief holding it flees and does not melee, and
		/// Dead gives it back.
		/// </summary>
		public Item stolenItem = null;

		/// <summary>
		/// Indexed by (int)AttackType: entry 0 for Physical, 1 and 2 for the breaths, 3 to 8 for
		/// the magic types MagicAttack picks.
		/// </summary>
		static private Color[] attackColorList = new Color[] {
			Color.black,
			new Color( 255f/255f,  96f/255f,   0f/255f),
			new Color( 64f/255f, 128f/255f, 255f/255f),
			new Color(128f/255f,   0f/255f, 255f/255f),
			new Color(  0f/255f,   0f/255f, 255f/255f),
			new Color(  0f/255f, 255f/255f,   0f/255f),
			new Color(128f/255f, 255f/255f,   0f/255f),
			new Color(255f/255f,   0f/255f, 128f/255f),
			new Color( 64f/255f,  64f/255f,  64f/255f)
		};
		/// <summary>
		/// Both language tables are filled once when the type is initialised; attackNameList picks
		/// one of them each time it is read.
		/// </summary>
		static private string[] attackNameListJP = new string[] {
			StringResource.GetString("JP", "MonsterAttack"),
			StringResource.GetString("JP", "MonsterBreath"),
			StringResource.GetString("JP", "MonsterBreath"),
			StringResource.GetString("JP", "MonsterMagic"),
			StringResource.GetString("JP", "MonsterMagic"),
			StringResource.GetString("JP", "MonsterMagic"),
			StringResource.GetString("JP", "MonsterMagic"),
			StringResource.GetString("JP", "MonsterMagic"),
			StringResource.GetString("JP", "MonsterMagic")
		};
		static private string[] attackNameListUS = new string[] {
			StringResource.GetString("US", "MonsterAttack"),
			StringResource.GetString("US", "MonsterBreath"),
			StringResource.GetString("US", "MonsterBreath"),
			StringResource.GetString("US", "MonsterMagic"),
			StringResource.GetString("US", "MonsterMagic"),
			StringResource.GetString("US", "MonsterMagic"),
			StringResource.GetString("US", "MonsterMagic"),
			StringResource.GetString("US", "MonsterMagic"),
			StringResource.GetString("US", "MonsterMagic")
		};
		static private string[] attackNameList => StringResource.isJapanese ? attackNameListJP : attackNameListUS;

		public MonsterData monsterData => MonsterData.get(this.monsterId);

		/// <summary>
		/// While the player is hungry the monster shows its hungry name, and Draw shows a food
		/// texture in place of its own.
		/// </summary>
		public string Name
		{
			get
			{
				if (game.player.isHungry)
					return monsterData.hungryName;
				else
					return monsterData.name;
			}
		}

		public string ShortName => monsterData.shortName;
		public int InitialHp => monsterData.hp;
		public int AttackPoint => monsterData.attackPoint;
		public int ArmorClass => monsterData.armorClass;
		/// <summary>
		/// Returns 5 only when the monster is awake and not asleep, otherwise 0.
		/// </summary>
		public int Agility
		{
			get
			{
				int result = 5;
				if (!isAwake) result = 0;
				if (isSleep) result = 0;
				return result;
			}
		}
		public int FollowRatio => monsterData.followRatio;
		/// <summary>
		/// Dead treats a negative id as having no fixed drop and rolls a random item in its place.
		/// </summary>
		public int DropItemId => (ItemData.getItemId(monsterData.dropItem));

		/// <summary>
		/// isAttacked is only a flag here; the wake-up happens in the next Update. HP is clamped at
		/// 0 before Dead(false) runs, so a kill grants experience.
		/// </summary>
		public void Attacked(int damage)
		{
			isAttacked = true;
			if (!isIdentified && game.player.isEquipRing("oIdentify"))
				isIdentified = true;
			hp -= damage;
			color = Color.red;
			if (hp <= 0) {
				hp = 0;
				Dead(false);
				SoundManager.instance.PlaySe(Se.hit3);
			}
		}

		/// <summary>
		/// Poison deaths log a different message and grant no experience. Killed monsters give exp
		/// in [exp, exp*3/2) because Random.Next excludes the upper bound, for example exp 10 gives
		/// Next(10, 15), so 10 to 14.
		/// </summary>
		public void Dead(bool isPoisonDeath)
		{
			isDead = true;
			deadFrame = 0;
			leftBottomText = string.Empty;
			if (isPoisonDeath)
			{
				game.AddLog(string.Format(StringResource.GetString("MonsterDied"), Name));
			}
			else
			{
				game.AddLog(string.Format(StringResource.GetString("MonsterKilled"), Name));
				int exp = game.random.Next(monsterData.exp, monsterData.exp * 3 / 2);
				game.player.GetExp(exp);
			}

			// A drop needs the cell to be empty of items; the checks below can only turn this off.
			var itemHere = game.getItem(mapPosition);
			var isDrop = (itemHere == null);
			// No item drops on a Nothing, Outside or Wall cell, on a door, or on a cell that already
			// holds an item, but a stolen item is given back even there: under the player when the thief
			// died inside a wall.
			if (game.map[mapPosition] == (int)Map.Type.Nothing || game.map[mapPosition] == (int)Map.Type.Outside || game.map[mapPosition] == (int)Map.Type.Wall)
				isDrop = false;
			else
			{
				// ドアの上には落とさない
				foreach (var door in game.doors)
				{
					if (door.mapPosition == mapPosition)
					{
						isDrop = false;
						break;
					}
				}
			}

			// The stolen item goes back first and the method returns, so a thief's death never
			// also rolls a normal drop.
			if (isDrop || stolenItem != null)
			{
				if (stolenItem != null)
				{
					// The item is rebuilt from its id, then count and revision are copied over; it
					// lands under the thief, or under the player when the thief's cell is not
					// movable.
					var returnedItem = game.CreateItem(Map.isMovable(game.map[mapPosition]) ? mapPosition : game.player.mapPosition, ItemData.getItemId(stolenItem.id), 0, false);
					returnedItem.count = stolenItem.count;
					returnedItem.revision = stolenItem.revision;
					game.items.Add(returnedItem);
					stolenItem = null;
					return;
				}

				var itemId = this.DropItemId;
				// A fixed exit drop below the item's own floor becomes food or gold with even
				// odds.
				if (itemId == ItemData.getItemId("aExit") && Mathf.Abs(game.floorLevel) < ItemData.get(itemId).floor)
				{
					itemId = ItemData.getItemId((game.random.Next(2) != 0) ? "food" : "gold");
				}

				// One roll splits into three bands: below spItemDropRatio the fixed drop is kept,
				// or a random one is used when there is none; in the next itemDropRatio-wide band
				// a random item replaces it; above both nothing drops. If the ratios were 0.1 and
				// 0.2, a roll of 0.05 keeps it, 0.25 gives a random item and 0.5 drops nothing.
				double rand = game.random.NextDouble();
				if (rand < MyGame.spItemDropRatio)
				{
					if (itemId < 0)
						itemId = ItemData.CreateRandomItemId(game.random, Mathf.Abs(game.floorLevel));
				}
				else if (rand < MyGame.spItemDropRatio + MyGame.itemDropRatio)
				{
					itemId = ItemData.CreateRandomItemId(game.random, Mathf.Abs(game.floorLevel));
				}
				else
				{
					return;
				}

				// An OnlyOne item already on the floor, held by any monster as stolen, or in the
				// player's inventory is swapped for food or gold.
				if ((ItemData.get(itemId).flag & ItemFlag.OnlyOne) != 0)
				{
					bool isExist = false;
					foreach (var floorItem in game.items)
					{
						if (floorItem.itemId == itemId)
						{
							isExist = true;
							break;
						}
					}
					if (!isExist)
					{
						foreach (var monster in game.monsters)
						{
							if (monster.stolenItem != null && monster.stolenItem.itemId == itemId)
							{
								isExist = true;
								break;
							}
						}
					}
					if (!isExist)
						isExist = (game.player.SearchItem(itemId) != null);

					if (isExist)
					{
						itemId = game.random.Next(2) != 0 ? ItemData.getItemId("food") : ItemData.getItemId("gold");
					}
				}

				// Only gold and food get a random amount; other items are created with a count of
				// 0.
				var count = 0;
				if (ItemData.getItemId("gold") == itemId)
					count = game.getRandomGold(5f);
				if (ItemData.getItemId("food") == itemId)
					count = game.getRandomFood(5f);

				game.items.Add(game.CreateItem(mapPosition, itemId, count, false));
			}
		}

		/// <summary>
		/// A dead monster shrinks its radius by 0.5 per frame and is flagged for removal once it
		/// reaches 0.
		/// </summary>
		public override void Update()
		{
			base.Update();

			if (isDead)
			{
				deadFrame++;
				radius -= 0.5f;
				if (radius <= 0)
					isRemove = true;
			}
			else
			{
				if (game.gameMode == GameMode.Normal)
				{
					if (isAttacked)
					{
						isAttacked = false;
						isAwake = true;
						isSleep = false;
					}
				}

				// Sleep cancels confusion on every frame, so a sleeping monster wakes unconfused.
				if (isSleep) isConfused = false;
			}

			// Later checks overwrite earlier ones, so the badge priority is Z, X, P, ?, then
			// speed; fast and slow together cancel to no speed mark. HP is shown only when
			// identified and no other badge is set, for example a sleeping, poisoned monster shows
			// Z.
			string text = string.Empty;
			if (!isDead)
			{
				if (isFast && isSlow)
					text = string.Empty;
				else if (isFast)
					text = "x2";
				else if (isSlow)
					text = "/2";

				if (isConfused)
					text = "?";
				if (isPoisoned)
					text = "P";
				if (isSealed)
					text = "X";
				if (isSleep)
					text = "Z";
				if (isIdentified && text == string.Empty)
					text = hp.ToString();
			}
			rightTopText = text;
		}

		public void AttackPlayer()
		{
			var attackName = attackNameList[(int)attackType];
			// The player's Agility is the dodge chance in percent; a dodge ends the attack before
			// any damage, side effect or armor check.
			if (game.random.Next(100) < game.player.Agility)
			{
				game.AddLog(string.Format(StringResource.GetString("AttackPlayerDodge"), Name, attackName));
				SoundManager.instance.PlaySe(Se.micro8);
				return;
			}

			int damage = 0;
			// The five status spells do no damage, so none of the on-hit effects below follow
			// them; confuse and illusion toggle the state and can cure it.
			if (attackType == AttackType.MagicSleep)
			{
				game.AddLog(string.Format(StringResource.GetString("AttackPlayerMagicSleep"), Name, attackName));
				game.player.isSleep = true;
			}
			else if (attackType == AttackType.MagicConfuse)
			{
				game.AddLog(string.Format(StringResource.GetString("AttackPlayerMagicConfused"), Name, attackName));
				game.player.isConfused = !game.player.isConfused;
			}
			else if (attackType == AttackType.MagicIllusion)
			{
				game.AddLog(string.Format(StringResource.GetString("AttackPlayerMagicIllusion"), Name, attackName));
				game.player.isIllusion = !game.player.isIllusion;
			}
			else if (attackType == AttackType.MagicParalyze)
			{
				game.AddLog(string.Format(StringResource.GetString("AttackPlayerMagicParalyzed"), Name, attackName));
				game.player.isParalyzed = true;
			}
			else if (attackType == AttackType.MagicSeal)
			{
				game.AddLog(string.Format(StringResource.GetString("AttackPlayerMagicSealed"), Name, attackName));
				game.player.isSealed = true;
			}
			else
			{
				if (attackType == AttackType.Physical)
				{
					// Damage is Next(AP*80/100, AP*130/100) minus armor, for example AP 10 and
					// armor 3 gives 8 to 12, so 5 to 9.
					damage = game.random.Next(AttackPoint * 80 / 100, AttackPoint * 130 / 100) - game.player.ArmorClass;
				}
				else if (attackType == AttackType.BreathFire || attackType == AttackType.BreathSnow)
				{
					// Breath uses 1.5 times the attack power: AP 10 becomes 15, rolling 12 to 18
					// before armor.
					int breathAttackPoint = AttackPoint + AttackPoint / 2;
					damage = game.random.Next(breathAttackPoint * 80 / 100, breathAttackPoint * 130 / 100) - game.player.ArmorClass;
				}
				else if (attackType == AttackType.MagicBegin)
				{
					// MagicBegin uses three times the attack power; any other attackType reaching
					// this branch leaves damage at 0.
					int magicAttackPoint = AttackPoint * 3;
					damage = game.random.Next(magicAttackPoint * 80 / 100, magicAttackPoint * 130 / 100) - game.player.ArmorClass;
				}
				if (damage <= 0)
				{
					// A blocked hit still does 1 damage with a chance of 1 in ArmorClass.
					if (game.random.Next(game.player.ArmorClass) == 0)
					{
						damage = 1;
						game.AddLog(string.Format(StringResource.GetString("AttackPlayerDamage0"), Name, attackName, damage.ToString()));
					}
					else
					{
						game.AddLog(string.Format(StringResource.GetString("AttackPlayerNoDamage"), Name, attackName));
						SoundManager.instance.PlaySe(Se.micro6);
					}
				}
				else
				{
					game.AddLog(string.Format(StringResource.GetString("AttackPlayerDamage"), Name, attackName, damage.ToString()));
				}
			}
			// Each on-hit effect below rolls separately, so one hit can poison, confuse and steal
			// at once.
			if (damage > 0)
			{
				game.player.Attacked(damage);
				game.player.ResumeStatus();
				CreatePlayerDamageEffectNumber(damage);

				if (monsterData.isFlag(MonsterFlag.Poison) && !game.player.isPoisoned && game.random.NextDouble() < MyGame.poisonedRatio)
				{
					game.player.isPoisoned = true;
					game.AddLog(StringResource.GetString("AttackPlayerPoisoned"));
				}
				if (monsterData.isFlag(MonsterFlag.Confuse) && game.random.NextDouble() < MyGame.confusedRatio)
				{
					game.player.isConfused = !game.player.isConfused;
					game.AddLog(StringResource.GetString("AttackPlayerConfused"));
				}
				if (monsterData.isFlag(MonsterFlag.Illusion) && game.random.NextDouble() < MyGame.illusionRatio)
				{
					game.player.isIllusion = !game.player.isIllusion;
					game.AddLog(StringResource.GetString("AttackPlayerIllusion"));
				}
				if (monsterData.isFlag(MonsterFlag.Paralyze) && !game.player.isParalyzed && game.random.NextDouble() < MyGame.paralyzedRatio)
				{
					game.player.isParalyzed = true;
					game.AddLog(StringResource.GetString("AttackPlayerParalyzed"));
				}
				// Drain needs level above 1; it lowers the level, removes the current level's exp
				// from totalExp and zeroes exp.
				if (monsterData.isFlag(MonsterFlag.Drain) && game.player.level > 1 && game.random.NextDouble() < MyGame.drainRatio)
				{
					game.player.level--;
					game.player.totalExp -= game.player.exp;
					game.player.exp = 0;
					game.AddLog(StringResource.GetString("AttackPlayerDrain"));
					game.effects.Add(Effect.CreateEffectMessage(dispCenterPosition, "LEVEL DOWN!", new Color(255f/255f, 0f/255f, 128f/255f)));
				}
				if (game.player.isSleep && game.random.NextDouble() < MyGame.awakeRatio)
				{
					game.player.isSleep = false;
					game.player.isIllusion = false;
					game.AddLog(StringResource.GetString("AttackPlayerAwake"));
				}
				// Only physical hits push, and only when the player is one straight step away
				// along the main direction from the monster.
				if (attackType == AttackType.Physical && monsterData.isFlag(MonsterFlag.PushAway) && game.random.NextDouble() < MyGame.pushAwayRatio)
				{
					var dir = Dir4Vector.getDir(game.player.mapPosition - mapPosition);
					var addVector = Dir4Vector.get(dir);
					if (game.player.mapPosition == mapPosition + addVector)
					{
						// ブレイクアウト
						int length = 4;
						IVector2 pushOffset = new IVector2(0, 0);
						bool isHitWall = false;
						// The player slides up to four tiles; a wall on step i deals 5 - i damage,
						// so 4 right away and 1 on the fourth step, while another monster stops
						// the slide without damage.
						for (int i = 1; i <= length; i++)
						{
							var nextPlayerPosition = game.player.mapPosition + addVector;
							if (!Map.isMovable(game.map[nextPlayerPosition]))
							{
								damage = (length + 1) - i;
								game.player.Attacked(damage);
								game.player.ResumeStatus();
								CreatePlayerDamageEffectNumber(damage, 15);
								isHitWall = true;
								break;
							}
							if (game.getMonster(nextPlayerPosition) != null)
							{
								break;
							}
							game.player.mapPosition += addVector;
							pushOffset -= addVector;
						}
						// pushOffset holds the reverse of the distance moved, so the sprite starts at its
						// old place and slides on screen to the new tile.
						game.player.moveDelta += (FVector2)pushOffset * 64;
						game.AddLog(string.Format(StringResource.GetString("AttackPlayerPushAway"), Name));
						// damage now holds the wall damage, not the hit damage, so this message
						// reports the wall hit.
						if (isHitWall)
							game.AddLog(string.Format(StringResource.GetString("AttackPlayerPushAwayWallHit"), damage));
					}
				}
				// Steals only from physical hits. An item is taken only when none is held; the
				// search starts at a random index and wraps to find the first unequipped item.
				if (attackType == AttackType.Physical && monsterData.isFlag(MonsterFlag.Steal) && game.random.NextDouble() < MyGame.stealRatio)
				{
					int itemCount = game.player.items.Count;
					int startIndex = game.random.Next(itemCount);

					int stealIndex = -1;
					if (stolenItem == null)
					{
						for (int i = 0; i < itemCount; i++)
						{
							int checkIndex = (startIndex + i) % itemCount;
							var playerItem = game.player.items[checkIndex];
							// 必ず装備中のアイテムでないことを確認
							if (!playerItem.isEquip)
							{
								stealIndex = checkIndex;
								break;
							}
						}
					}
					if (stealIndex >= 0)
					{
						stolenItem = game.player.items[stealIndex];
						game.player.items.Remove(stolenItem);
						game.AddLog("  " + string.Format(StringResource.GetString("AttackPlayerSteal"), stolenItem.NameWithCount));
						game.AddLog(string.Format(StringResource.GetString("AttackPlayerStealWho"), Name));
						game.effects.Add(Effect.CreateEffectMessage(dispCenterPosition, "Item Stolen!", new Color(0f/255f, 192f/255f, 255f/255f)));
					}
					else if (game.random.Next(2) == 0)
					{
						int goldStolen = Mathf.Min(game.getRandomGold(3), game.player.gold);
						if (goldStolen > 0)
						{
							game.AddLog("  " + string.Format(StringResource.GetString("AttackPlayerStealGold"), goldStolen.ToString()));
							game.AddLog(string.Format(StringResource.GetString("AttackPlayerStealWho"), Name));
							game.player.gold -= goldStolen;
							game.effects.Add(Effect.CreateEffectMessage(dispCenterPosition, "Gold Stolen!", new Color(0f/255f, 192f/255f, 255f/255f)));
						}
					}
					else
					{
						int foodStolen = Mathf.Min(game.getRandomFood(3), game.player.food);
						if (foodStolen > 0)
						{
							game.AddLog("  " + string.Format(StringResource.GetString("AttackPlayerStealFood"), foodStolen.ToString()));
							game.AddLog(string.Format(StringResource.GetString("AttackPlayerStealWho"), Name));
							game.player.food -= foodStolen;
							game.effects.Add(Effect.CreateEffectMessage(dispCenterPosition, "Food Stolen!", new Color(0f/255f, 192f/255f, 255f/255f)));
						}
					}
				}
			}

			// Runs after every attack that was not dodged, whether or not it did damage.
			game.player.TryArmorShieldFallDown();
		}

		public void CreatePlayerDamageEffectNumber(int damagePoint)
		{
			CreatePlayerDamageEffectNumber(damagePoint, 0);
		}

		public void CreatePlayerDamageEffectNumber(int damagePoint, int delay)
		{
			// The direction from the monster to the player is passed to the number effect for its
			// motion.
			var dir = Dir4Vector.getDir(game.player.mapPosition - mapPosition);
			game.effects.Add(Effect.CreateEffectNumber(game.player.dispCenterPosition, dir, damagePoint, new Color(255f/255f, 0f/255f, 128f/255f), delay));
		}

		bool BreathAttack(AttackType targetAttackType)
		{
			// Breath only happens within an axis distance of 3, and in a random direction, not one
			// aimed at the player.
			var distance = (game.player.mapPosition - this.mapPosition).axisDistance;
			if (distance <= 3)
			{
				Dir4 dir = (Dir4)game.random.Next((int)Dir4.Max);
				var vector = Dir4Vector.get(dir);
				int breathLength = 1;
				// Walks up to four tiles and stops on the first tile that is not movable; the
				// player counts as hit when met before that tile.
				for (; breathLength <= 4; breathLength++)
				{
					var position = this.mapPosition + vector * breathLength;
					if (!isAttack)
					{
						if (position == game.player.mapPosition)
						{
							isAttack = true;
							this.attackType = targetAttackType;
						}
					}
					if (!Map.isMovable(game.map[position]))
						break;
				}
				// breathLength ends at the blocking tile or at 5, so the drawn length is 0 to 4
				// tiles. A miss with a drawn breath returns false, letting DecideAction try other
				// actions; a wall right next to the monster with no hit draws nothing.
				if (isAttack || breathLength > 1)
				{
					game.effects.Add(Effect.CreateEffectCast(dispCenterPosition, dir, attackColorList[(int)targetAttackType], breathLength - 1));
					return isAttack;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true whenever the player is in range, even on a miss, so DecideAction then
		/// returns isAttack and the monster makes no move decision that turn.
		/// </summary>
		bool MagicAttack()
		{
			var distance = (game.player.mapPosition - this.mapPosition).axisDistance;
			if (distance <= 3)
			{
				Dir4 dir = (Dir4)game.random.Next((int)Dir4.Max);
				var vector = Dir4Vector.get(dir);
				for (int magicLength = 1; magicLength <= 4; magicLength++)
				{
					var position = this.mapPosition + vector * magicLength;
					if (position == game.player.mapPosition)
					{
						this.isAttack = true;
						break;
					}
				}
				// Picks one of the magic types 3 to 8 at random; the cast path ignores walls and
				// is always drawn four tiles long.
				this.attackType = (AttackType)game.random.Next(3, 9);
				game.effects.Add(Effect.CreateEffectCast(dispCenterPosition, dir, attackColorList[(int)attackType], 4));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true when the monster will attack this turn. The order matters: a disturbed
		/// skip, waking in a corridor or an active area, poison recovery then poison damage, sleep
		/// recovery, an exit while idle, confusion recovery, fire breath, snow breath, magic unless
		/// sealed, melee, and finally movement.
		/// </summary>
		public bool DecideAction()
		{
			isAttack = false;
			attackType = AttackType.Physical;

			if (isDisturbed)
			{
				isDisturbed = false;
				return false;
			}
			
			if (!isAwake)
			{
				if (game.map[this.mapPosition] == (int)Map.Type.Corridor)
					this.isAwake = true;
				if (game.map.isMonsterActive(this.mapPosition))
					this.isAwake = true;
			}

			if (isPoisoned && game.random.NextDouble() < MyGame.monsterPoisonedRecoveryRatio)
				isPoisoned = false;

			if (isPoisoned)
			{
				color = Color.red;
				hp--;
				if (hp <= 0)
				{
					hp = 0;
					Dead(true);
					return false;
				}
			}

			if (isSleep && game.random.NextDouble() < MyGame.monsterSleepRecoveryRatio)
				isSleep = false;

			if ((!isAwake) || isSleep)
				return false;

			if (isConfused && game.random.NextDouble() < MyGame.monsterConfusedRecoveryRatio)
				isConfused = false;

			if (monsterData.isFlag(MonsterFlag.BreathFire) && game.random.NextDouble() < MyGame.breathRatio && BreathAttack(AttackType.BreathFire))
			{
				return true;
			}

			if (monsterData.isFlag(MonsterFlag.BreathSnow) && game.random.NextDouble() < MyGame.breathRatio && BreathAttack(AttackType.BreathSnow))
			{
				return true;
			}

			if (!this.isSealed && monsterData.isFlag(MonsterFlag.Magic) && game.random.NextDouble() < MyGame.magicRatio && MagicAttack())
			{
				return isAttack;
			}

			var contactDir = getContactPlayer();
			if (contactDir != Dir5.Null)
			{
				// A thief holding loot never melees; an unseen player is never meleed; a confused
				// monster attacks only 1 time in 4 and otherwise falls through to movement.
				if (!monsterData.isFlag(MonsterFlag.Steal) || stolenItem == null)
				{
					if (!game.player.isUnseen)
					{
						if (!isConfused || game.random.Next(4) == 0)
						{
							isAttack = true;
							return true;
						}
					}
				}
			}

			// fastSlow adds one for a fast monster or a slow player and subtracts one for the
			// reverse. At 0 or above the monster takes 2^fastSlow steps, stopping once adjacent to
			// the player, for example a fast monster against a slow player takes 4 steps.
			moveFrame++;
			int fastSlow = 0;
			if (isFast) fastSlow++;
			if (isSlow) fastSlow--;
			if (game.player.isSlow) fastSlow++;
			if (game.player.isFast) fastSlow--;

			if (fastSlow >= 0)
			{
				int moveCount = 1 << fastSlow;
				for (int i = 0; i < moveCount; i++)
				{
					DecideMovePosition(ref nextPosition);
					contactDir = getContactPlayer(nextPosition);
					if (contactDir != Dir5.Null)
						break;
				}
			}
			else
			{
				// When fastSlow is negative the monster moves only when moveFrame is a multiple of
				// 2^-fastSlow, so at -1 it moves every other call.
				var subFrame = 1 << -fastSlow;
				if ((moveFrame & (subFrame - 1)) == 0)
					DecideMovePosition(ref nextPosition);
			}
			return false;
		}

		void DecideMovePosition(ref IVector2 position)
		{
			// Moves are random while confused or when the player is unseen, and also when a 0 to
			// 99 roll is at or above FollowRatio.
			if (isConfused || game.player.isUnseen)
			{
				Move(ref position, (Dir4)game.random.Next((int)Dir4.Max));
				return;
			}

			if (game.random.Next(100) >= FollowRatio)
			{
				Move(ref position, (Dir4)game.random.Next((int)Dir4.Max));
				return;
			}

			var vector = game.player.mapPosition - position;
			// A thief holding loot reverses the vector and runs from the player.
			if (monsterData.isFlag(MonsterFlag.Steal) && stolenItem != null)
			{
				if (game.player.isUnseen)
				{
					Move(ref position, (Dir4)game.random.Next((int)Dir4.Max));
					return;
				}
				vector = -vector;
			}

			// A Through monster more than 10 tiles away along the axes stays put.
			if (monsterData.isFlag(MonsterFlag.Through))
			{
				int dist = vector.axisLength;
				if (dist > 10)
				{
					return;
				}
			}

			var mainDir = Dir4Vector.getDir(vector);
			var subDir = Dir4Vector.getSubDir(vector);
			// On a straight line, or on a coin flip, the main direction is tried first and the sub
			// direction second; otherwise the order is swapped. If both fail one random step is
			// tried, which may also fail and leave the position unchanged.
			if (vector.x == 0 || vector.y == 0 || game.random.Next(2) == 0)
			{
				if (Move(ref position, mainDir))
					return;
				if (Move(ref position, subDir))
					return;
			}
			else
			{
				if (Move(ref position, subDir))
					return;
				if (Move(ref position, mainDir))
					return;
			}
			Move(ref position, (Dir4)game.random.Next((int)Dir4.Max));
		}

		/// <summary>
		/// Changes position only when the step succeeds; the result lets callers try fallback
		/// directions.
		/// </summary>
		bool Move(ref IVector2 position, Dir4 dir)
		{
			var moveDir = Dir4Vector.get(dir);
			if (isMovable(position + moveDir))
			{
				position = position + moveDir;
				return true;
			}
			return false;
		}

		bool isMovable(IVector2 position)
		{
			// The player's tile and any tile another monster is about to enter are blocked; the
			// occupancy checks run before the Through check, so a Through monster skips only the
			// bounds and terrain checks.
			if (position == game.player.mapPosition)
				return false;

			if (game.getNextMonster(position) != null)
				return false;

			if (monsterData.isFlag(MonsterFlag.Through))
				return true;

			if (position.x < 0 || position.x >= game.map.Width || position.y < 0 || position.y >= game.map.Height)
				return false;

			if (!Map.isMonsterMovable(game.map[position]))
				return false;
			return true;
		}

		public void ActTurn()
		{
			if (!isAttack)
			{
				// moveDelta takes away the step times 64 so the sprite starts drawn at the old
				// tile and slides to the new one.
				moveDelta -= (FVector2)(nextPosition - mapPosition) * 64;
				mapPosition = nextPosition;
			}
		}

		Dir5 getContactPlayer()
		{
			return getContactPlayer(this.mapPosition);
		}

		/// <summary>
		/// Returns the Dir4 index, cast to Dir5, of the straight step that reaches the player, or
		/// Dir5.Null; a player on a diagonal does not count as contact.
		/// </summary>
		Dir5 getContactPlayer(IVector2 position)
		{
			for (int i = 0; i < (int)Dir4.Max; i++)
			{
				var vector = Dir4Vector.vectors[i];
				if (position.x + vector.x == game.player.mapPosition.x && position.y + vector.y == game.player.mapPosition.y)
					return (Dir5)i;
			}
			return Dir5.Null;
		}

		public void PushAway(Dir4 dir)
		{
			nextPosition = mapPosition;
			// A Through monster takes ten single-step tries; any other monster slides until its
			// first blocked step.
			if (monsterData.isFlag(MonsterFlag.Through))
			{
				for (int i = 0; i < 10; i++)
					Move(ref nextPosition, dir);
			}
			else
			{
				while (Move(ref nextPosition, dir))
				{
				}
			}

			// pushAwayDelta holds the slide distance for animation; isDisturbed makes the monster
			// lose its next decision, and the push wakes it.
			pushAwayDelta = (Vector2)(this.mapPosition - nextPosition) * 64;
			mapPosition = nextPosition;
			isDisturbed = true;
			isSleep = false;
		}

		/// <summary>
		/// Healing is clamped at hpMax; the log message is written before the clamp and reports the
		/// full amount asked for.
		/// </summary>
		public void GetHp(int getHp, bool isLog)
		{
			if (isLog)
				game.AddLog(string.Format(StringResource.GetString("MonsterHeal"), Name, getHp.ToString()));
			hp += getHp;
			if (hp > hpMax)
				hp = hpMax;
		}

		public override void Draw(DrawContext dc)
		{
			base.Draw(dc);

			var rect = dispRectangle;

			// The texture is drawn 6 pixels inside the tile on each side.
			rect.Inflate(-6, -6);
			dc.Draw(game.player.isHungry ? ItemKindInfo.get(ItemKind.Food).texture : MonsterData.get(this.monsterId).texture, rect, textColor.ToColor() * alpha);

			if(rightTopText != null && rightTopText != string.Empty)
			{
				// The badge is a black circle of radius 10 set 2 pixels in from the top-right
				// corner, with the text centred on it.
				rect = this.dispRectangle;
				int textRadius = 10;
				Vector2 pos = new Vector2(rect.Right - 2 - textRadius, rect.Top + 2 + textRadius);
				dc.Draw(dc.texCircle, new Rectangle((int)(pos.x - textRadius), (int)(pos.y - textRadius), textRadius * 2, textRadius * 2), Color.black);
				dc.DrawString(rightTopText, pos, textColor, 0.35f, TextAnchor.MiddleCenter);
			}
		}
	}
	
}
