/*
 * Models the player character of a tile-based dungeon game: stats, status flags, inventory and
 * equipment, and the per-frame movement and death handling. Attack, armour, agility and luck are
 * recomputed on every read from the level, the equipped entries of the items list and the status
 * flags, so they change as soon as a flag or an item's isEquip changes. Drag input runs through
 * OnMove into OnMoveSub, which builds up a sub-tile localPosition and, once it passes half a tile,
 * either steps mapPosition or starts an attack on a monster in the target cell. OnStop, OnTurn and
 * OnAction handle release, facing and tile actions. Update eases the drawn facing toward dir and
 * runs the death timeline. Log, effects, map, target monster and thrown item are shared game
 * state, read and written through game.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Collections.Generic;

namespace Metrogue
{
    /// <summary>
    /// The player character. Equipment is not kept in separate slots: an item counts as equipped
    /// when its isEquip flag is set, so every equipment query scans items.
    /// </summary>
    [Serializable]
    public class Player : ActiveTile
    {
        /// <summary>
        /// Upper bound that GetGold clamps gold to.
        /// </summary>
        public const int goldMax = 999999;
        /// <summary>
        /// Upper bound that GetFood clamps food to.
        /// </summary>
        public const int foodMax = 9999;
        /// <summary>
        /// GetExp stops level rises at this value and also caps hpMax at it.
        /// </summary>
        public const int levelMax = 999;

        public string name;

        // 向き
        public int dir;

        /// <summary>
        /// Facing as drawn, in the same 16-bit angle units as dir. Update moves it toward dir by an
        /// eighth of the shorter gap each frame, and Draw masks it with 0xFFFF before turning it
        /// into radians.
        /// </summary>
        public int dispDir;

        /// <summary>
        /// Set by OnMoveSub when a drag finishes a tile step or is used up by sleep or paralysis.
        /// Once it is set, later y-axis step checks in OnMoveSub are skipped. Nothing in this class
        /// clears it.
        /// </summary>
        public bool isTurnAction;
        /// <summary>
        /// localPosition at the moment StartAttackMonster ran, kept after the offset is folded into
        /// moveDelta.
        /// </summary>
        public FVector2 targetVector;
        /// <summary>
        /// Extra draw offset. Draw adds it to moveDelta only for the base draw and then takes it
        /// away, so it never builds up in moveDelta.
        /// </summary>
        public FVector2 viewDelta;

        /// <summary>
        /// Set by OnFlow; this class never clears it.
        /// </summary>
        public bool isFlow;
        /// <summary>
        /// Damped to half of itself on each Update.
        /// </summary>
        public FVector2 accel;
        /// <summary>
        /// Set by OnFlow from a strong enough acceleration sample. Each Update keeps 95% of it.
        /// </summary>
        public FVector2 velocity;

        /// <summary>
        /// Frames since hp reached 0. Attacked sets it to 0 on death, and Update counts up from
        /// there: frame 180 decides resurrection or tombstone, frame 360 logs the ending line.
        /// </summary>
        public int deadFrame;

        /// <summary>
        /// Current level. GetExp raises it and stops at levelMax. It is also the base value of
        /// AttackPoint and ArmorClass.
        /// </summary>
        public int level;
        /// <summary>
        /// Lifetime experience. It only grows, while exp is reduced on each level-up.
        /// </summary>
        public int totalExp;
        /// <summary>
        /// Experience inside the current level. GetExp keeps it below NeedExp(level).
        /// </summary>
        public int exp;

        public int gold;
        public int food;

        // 睡眠中
        public bool isSleep;

        // 麻痺中
        public bool isParalyzed;

        // 鈍足中
        public bool isSlow;

        // 加速中
        public bool isFast;

        // 毒中
        public bool isPoisoned;

        // 混乱中
        public bool isConfused;

        // 幻惑中
        public bool isIllusion;

        // 封印中
        public bool isSealed;

        // 透明中
        public bool isInvisible;

        // 目に見えない状態
        public bool isUnseenStore;

        public Rectangle dispRectangleStore;

        /// <summary>
        /// Turns left on the temporary attack boost. While above 0, getAttackPoint adds a quarter
        /// (at least 1). ResumeTempStatus counts it down.
        /// </summary>
        public int tempApTurn;
        /// <summary>
        /// Turns left on the temporary armour boost, handled the same way in ArmorClass.
        /// </summary>
        public int tempAcTurn;
        /// <summary>
        /// Turns left on the temporary agility boost, handled the same way in Agility.
        /// </summary>
        public int tempAgTurn;

        public int changeFrameAp;
        public int changeFrameAc;
        public int changeFrameAg;

        /// <summary>
        /// Acceleration samples. OnFlow reads only the last element and uses zero when the list is
        /// empty.
        /// </summary>
        public List<FVector2> accelList = new List<FVector2>(1);

        /// <summary>
        /// Inventory. A stack is one entry with a count; UseItem lowers the count or removes the
        /// entry.
        /// </summary>
        public List<Item> items = new List<Item>();

        public Player() : base()
        {
        }

        /// <summary>
        /// Builds a new list on each call with every item of the given kind whose isEquip is set,
        /// in inventory order. It returns an empty list, never null, when nothing matches.
        /// </summary>
        public List<Item> getEquip(ItemKind itemKind)
        {
            List<Item> list = new List<Item>();

            for (int i = 0; i < this.items.Count; i++)
            {
                Item item = this.items[i];

                if ((item.itemKind == itemKind) && item.isEquip)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// The equipped weapon. It is used only when exactly one Weapon is equipped; otherwise an
        /// equipped Bow stands in when exactly one is equipped; otherwise null. With two Weapons
        /// equipped, the Weapon branch yields nothing.
        /// </summary>
        public Item equipWeapon
        {
            get
            {
                List<Item> list = this.getEquip(ItemKind.Weapon);

                if (list.Count == 1)
                {
                    return list[0];
                }

                list = this.getEquip(ItemKind.Bow);

                if (list.Count == 1)
                {
                    return list[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Null unless exactly one Bow is equipped.
        /// </summary>
        public Item equipBow
        {
            get
            {
                List<Item> list = this.getEquip(ItemKind.Bow);

                if (list.Count == 1)
                {
                    return list[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Null unless exactly one Armor item is equipped.
        /// </summary>
        public Item equipArmor
        {
            get
            {
                List<Item> list = this.getEquip(ItemKind.Armor);

                if (list.Count == 1)
                {
                    return list[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Null unless exactly one Shield is equipped.
        /// </summary>
        public Item equipShield
        {
            get
            {
                List<Item> list = this.getEquip(ItemKind.Shield);

                if (list.Count == 1)
                {
                    return list[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Every equipped ring. If any of them has id oDeny, an empty list comes back instead, so
        /// each ring lookup in this class (bonuses, auto-potion, wear checks, isEquipRing) behaves
        /// as if no ring were worn, including the oDeny ring itself.
        /// </summary>
        public List<Item> equipRing
        {
            get
            {
                List<Item> list = this.getEquip(ItemKind.Ring);

                foreach (Item item in list)
                {
                    if (item.id == "oDeny")
                    {
                        return new List<Item>();
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// True when an equipped ring has this id. It goes through equipRing, so an oDeny ring
        /// makes it false for every id.
        /// </summary>
        public bool isEquipRing(string id)
        {
            foreach (Item item in this.equipRing)
            {
                if (item.id == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Colour for the food readout. It reads game.player.food rather than this.food. Once the
        /// game is cleared it is always white. Exactly 0 gives red, and any value below 100 that is
        /// not 0, negatives included, gives amber; for example 50 is amber and 100 is white.
        /// </summary>
        public Color foodColor
        {
            get
            {
                if (game.isGameClear)
                {
                    return Color.white;
                }

                if (game.player.food == 0)
                {
                    return Color.red;
                }

                if (game.player.food < 100)
                {
                    return new Color(0.8f, 0.7f, 0.0f);
                }

                return Color.white;
            }
        }

        /// <summary>
        /// The level is capped at 37 before the power is taken. The power is truncated to int
        /// before the factor of 5, so the steps are coarse: level 1 gives (int)1.4 * 5 = 5, level 2
        /// gives (int)1.96 * 5 = 5, level 3 gives (int)2.744 * 5 = 10 and level 10 gives 28 * 5 =
        /// 140. High levels hit the 99999 ceiling.
        /// </summary>
        public static int NeedExp(int level)
        {
            level = Mathf.Min(level, 37);
            int needExp = (int)Math.Pow(1.4, level) * 5;
            needExp = needExp > 99999 ? 99999 : needExp;

            return needExp;
        }

        /// <summary>
        /// Hidden either by the invisible status or by an equipped oUnseen ring. isInvisible is
        /// only the status part.
        /// </summary>
        public bool isUnseen
        {
            get
            {
                if (this.isInvisible)
                {
                    return true;
                }

                if (this.isEquipRing("oUnseen"))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Hunger is food at or below 0 before the game is cleared. It cuts AP and AC to 75% and
        /// halves agility.
        /// </summary>
        public bool isHungry
        {
            get { return !game.isGameClear && (this.food <= 0); }
        }

        /// <summary>
        /// Sets the stats on this object but adds the starter kit to game.player.items, so the
        /// items land here only when this object is game.player. The weapon, armour and shield are
        /// created equipped. The potions are stacks of 3.
        /// </summary>
        public void SetInitialParam()
        {
            this.level = 1;

            this.exp = 0;
            this.hp = this.hpMax = 15;
            this.gold = 300;
            this.food = 1000;

            game.player.items.Add(game.CreateItem(new IVector2(), ItemData.getItemId("pHeal"), 3, false));
            game.player.items.Add(game.CreateItem(new IVector2(), ItemData.getItemId("pUnPoison"), 3, false));

            Item club = game.CreateItem(new IVector2(), ItemData.getItemId("wClub"), 1, true);
            club.isEquip = true;
            game.player.items.Add(club);

            Item armor = game.CreateItem(new IVector2(), ItemData.getItemId("arLeather"), 1, true);
            armor.isEquip = true;
            game.player.items.Add(armor);

            Item shield = game.CreateItem(new IVector2(), ItemData.getItemId("shLeather"), 1, true);
            shield.isEquip = true;
            game.player.items.Add(shield);

            game.AddLog("  " + StringResource.GetString("GameOpening2"));
            game.AddLog(" " + string.Format(StringResource.GetString("GameOpening1"), game.player.name));
            game.AddLog(StringResource.GetString("GameOpening0"));
        }

        /// <summary>
        /// Localised labels for the active statuses, in a fixed order. The last label follows
        /// isUnseen, so an oUnseen ring shows it even without the invisible status.
        /// </summary>
        public List<string> StatusText
        {
            get
            {
                List<string> list = new List<string>();

                if (this.isSleep)
                {
                    list.Add(StringResource.GetString("StatusSleep"));
                }

                if (this.isParalyzed)
                {
                    list.Add(StringResource.GetString("StatusParalyzed"));
                }

                if (this.isSlow)
                {
                    list.Add(StringResource.GetString("StatusSlow"));
                }

                if (this.isFast)
                {
                    list.Add(StringResource.GetString("StatusFast"));
                }

                if (this.isPoisoned)
                {
                    list.Add(StringResource.GetString("StatusPoisoned"));
                }

                if (this.isConfused)
                {
                    list.Add(StringResource.GetString("StatusConfused"));
                }

                if (this.isIllusion)
                {
                    list.Add(StringResource.GetString("StatusIllusion"));
                }

                if (this.isSealed)
                {
                    list.Add(StringResource.GetString("StatusSealed"));
                }

                if (this.isUnseen)
                {
                    list.Add(StringResource.GetString("StatusUnseen"));
                }

                return list;
            }
        }

        /// <summary>
        /// Melee attack value. It uses equipWeapon, which can be a lone equipped bow.
        /// </summary>
        public int AttackPoint
        {
            get { return this.getAttackPoint(this.equipWeapon); }
        }

        /// <summary>
        /// Attack value for a throw. The thrown item takes the weapon's place, so its ap and
        /// absRevision count and the equipped weapon's do not.
        /// </summary>
        public int AttackPointThrow
        {
            get { return this.getAttackPoint(game.throwItem); }
        }

        /// <summary>
        /// Order matters: the level, then equipment bonuses (all skipped while invisible), then the
        /// hunger cut, then the temporary boost, then a clamp to 0..99. Example: level 5 with a
        /// weapon of ap 4 and absRevision 1 gives 10; hungry gives 10 * 75 / 100 = 7; a boost adds
        /// max(1, 7 / 4) = 1, giving 8.
        /// </summary>
        private int getAttackPoint(Item weapon)
        {
            int ap = this.level;

            if (!this.isInvisible)
            {
                if (weapon != null)
                {
                    ap += weapon.ap + weapon.absRevision;
                }

                foreach (Item item in this.equipRing)
                {
                    if (item.id == "oStrong")
                    {
                        ap += item.param + item.absRevision;
                    }
                }

                foreach (Item item in this.getEquip(ItemKind.Amulet))
                {
                    if (item.id == "aHero")
                    {
                        ap += 1 + item.absRevision;
                    }
                }
            }

            if (this.isHungry)
            {
                // Integer arithmetic truncates, so small values can lose a point, for example 3 *
                // 75 / 100 = 2.
                ap = (ap * 75) / 100;
            }

            if (this.tempApTurn > 0)
            {
                // At least 1 so the boost shows even on small values, where ap / 4 would be 0.
                ap += Mathf.Max(1, ap / 4);
            }

            if (ap < 0)
            {
                ap = 0;
            }
            else if (ap > 99)
            {
                ap = 99;
            }

            return ap;
        }

        /// <summary>
        /// Same steps as getAttackPoint, with armour, shield, oEndure rings and the aHero amulet
        /// instead. Example: level 3, armour param 2, shield param 1 with no revisions gives 6;
        /// hungry gives 4; a boost gives 4 + max(1, 1) = 5.
        /// </summary>
        public int ArmorClass
        {
            get
            {
                int ac = this.level;

                if (!this.isInvisible)
                {
                    Item armor = this.equipArmor;

                    if (this.equipArmor != null)
                    {
                        ac += armor.param + armor.absRevision;
                    }

                    Item shield = this.equipShield;

                    if (shield != null)
                    {
                        ac += shield.param + shield.absRevision;
                    }

                    foreach (Item item in this.equipRing)
                    {
                        if (item.id == "oEndure")
                        {
                            ac += item.param + item.absRevision;
                        }
                    }

                    foreach (Item item in this.getEquip(ItemKind.Amulet))
                    {
                        if (item.id == "aHero")
                        {
                            ac += 1 + item.absRevision;
                        }
                    }
                }

                if (this.isHungry)
                {
                    ac = (ac * 75) / 100;
                }

                if (this.tempAcTurn > 0)
                {
                    ac += Mathf.Max(1, ac / 4);
                }

                if (ac < 0)
                {
                    ac = 0;
                }
                else if (ac > 99)
                {
                    ac = 99;
                }

                return ac;
            }
        }

        /// <summary>
        /// Starts at 10 and adds 10 for each of armour and shield that is not equipped, so a
        /// character with neither has 30. Speed multipliers apply before the hunger and sleep cuts.
        /// Example: 30 while fast is 60, also slow is 30, also hungry is 15. Sleep forces 0, but a
        /// temporary boost afterwards still adds max(1, 0 / 4) = 1.
        /// </summary>
        public int Agility
        {
            get
            {
                int ag = 10;

                if (!this.isInvisible)
                {
                    Item armor = this.equipArmor;

                    if (armor == null)
                    {
                        ag += 10;
                    }

                    Item shield = this.equipShield;

                    if (shield == null)
                    {
                        ag += 10;
                    }

                    foreach (Item item in this.equipRing)
                    {
                        if (item.id == "oSpeed")
                        {
                            // Each point of ring param plus revision is worth 10 agility, the same
                            // scale as a missing armour piece.
                            ag += (item.param + item.absRevision) * 10;
                        }
                    }

                    foreach (Item item in this.getEquip(ItemKind.Amulet))
                    {
                        if (item.id == "aHero")
                        {
                            ag += (1 + item.absRevision) * 10;
                        }
                    }
                }

                if (this.isFast)
                {
                    ag *= 2;
                }

                if (this.isSlow)
                {
                    ag /= 2;
                }

                if (this.isHungry)
                {
                    ag /= 2;
                }

                if (this.isSleep)
                {
                    ag = 0;
                }

                if (this.tempAgTurn > 0)
                {
                    ag += Mathf.Max(1, ag / 4);
                }

                if (ag < 0)
                {
                    ag = 0;
                }
                else if (ag > 99)
                {
                    ag = 99;
                }

                return ag;
            }
        }

        /// <summary>
        /// Base 50 with the gold bonuses adding up: under 1000 gives +10, under 100 another +10,
        /// exactly 0 another +10. So 0 gold gives 80, 500 gold gives 60, and 1000 or more gives 50.
        /// Being unseen takes away 20, and aLucky amulets add 10 per 1 + revision. The result is
        /// clamped to 0..99 and drives the recovery rate in ResumeStatus.
        /// </summary>
        public int LuckPoint
        {
            get
            {

                int luck = 50;

                if (this.isUnseen)
                {
                    luck -= 20;
                }

                if (this.gold < 1000)
                {
                    luck += 10;
                }

                if (this.gold < 100)
                {
                    luck += 10;
                }

                if (this.gold == 0)
                {
                    luck += 10;
                }

                foreach (Item item in this.getEquip(ItemKind.Amulet))
                {
                    if (item.id == "aLucky")
                    {
                        luck += (1 + item.absRevision) * 10;
                    }
                }

                if (luck < 0)
                {
                    luck = 0;
                }
                else if (luck > 99)
                {
                    luck = 99;
                }

                return luck;
            }
        }

        /// <summary>
        /// Restores full hp, clears each status flag and unequips every item. The temporary boost
        /// turn counters are left as they are.
        /// </summary>
        public void SetGameClear()
        {
            this.hp = this.hpMax;

            this.isSleep = false;
            this.isParalyzed = false;
            this.isSlow = false;
            this.isFast = false;
            this.isPoisoned = false;
            this.isConfused = false;
            this.isIllusion = false;
            this.isSealed = false;
            this.isInvisible = false;

            foreach (Item item in this.items)
            {
                item.isEquip = false;
            }
        }

        /// <summary>
        /// The character counts as dead only at exactly 0 hp. Attacked sets hp to 0 on a fatal hit,
        /// so this check holds after one.
        /// </summary>
        public bool isDead
        {
            get
            {
                return (this.hp == 0);
            }
        }

        /// <summary>
        /// Runs each frame: damps the flow motion, eases the drawn facing, reveals the current cell
        /// and, while dead, moves the death timeline forward.
        /// </summary>
        public override void Update()
        {
            base.Update();

            this.accel *= 0.5f;
            this.velocity *= 0.95f;

            // dir and dispDir are angles in 16-bit units (65536 = full turn). Masking the
            // difference with 0xFFFF and folding values of 32768 or more into the negative range
            // picks the shorter way round, e.g. dir 1000, dispDir 65000 gives dirDiff 1536, not
            // -64000.
            int dirDiff = (this.dir - this.dispDir) & 0xFFFF;

            if (dirDiff >= 32768)
            {
                dirDiff -= 65536;
            }

            // An eighth of the gap per frame. Division truncates toward zero, so a gap smaller
            // than 8 units leaves dispDir where it is; a gap of 1536 moves it by 192.
            this.dispDir += dirDiff / 8;

            // Reveals the map around the player's cell on every frame, alive or dead.
            game.map.ToVisible(this.mapPosition);

            if (this.isDead)
            {
                this.deadFrame++;

                if (this.deadFrame == 180)
                {
                    // The check happens once, on frame 180. If a resurrection item is carried, the
                    // whole inventory entry is removed, not one from its count as in UseItem.
                    Item resItem = this.SearchItem(ItemData.getItemId("aResurrect"));

                    if (resItem != null)
                    {
                        this.items.Remove(resItem);

                        game.AddLog("  " + StringResource.GetString("GameResurrect1"));
                        game.AddLog(string.Format(StringResource.GetString("GameResurrect0"), resItem.Name));

                        // Back to 1 hp and fully visible. The early return skips the fade below,
                        // and deadFrame stays at 180 until the next death, when Attacked resets
                        // it.
                        this.hp = 1;
                        this.alpha = 1.0f;

                        game.effects.Add(Effect.CreateEffectRect(game.player.mapPosition, Color.white, EffectRectType.Gather));

                        game.ClearGestures();
                        return;
                    }
                    else
                    {
                        game.effects.Add(Effect.CreateEffectTombstone(game.player.mapPosition));
                        game.appBarMode = AppBarMode.GameOver;
                    }
                }

                if (this.deadFrame == 360)
                {
                    game.AddLog("                    - THE END -");
                }

                // Fades over the first 180 frames, for example frame 90 gives alpha 0.5, and stays
                // clamped at 0 afterwards.
                this.alpha = 1.0f - (this.deadFrame / 180.0f);

                if (this.alpha < 0.0f)
                {
                    this.alpha = 0.0f;
                }

                return;
            }
        }

        /// <summary>
        /// Loops while an oPotion ring is equipped. On each pass it uses one carried cure potion
        /// that matches a current status, checking poison, then confusion, then illusion, and wears
        /// the ring. After each use it starts over, because the ring or the statuses may have
        /// changed. Every pass that continues uses up one potion, so the loop ends once no ring, no
        /// matching status or no matching potion is left.
        /// </summary>
        public void ResumeByAutoPotion()
        {
            for (; ; )
            {
                Item potionRing = null;

                foreach (Item item in this.equipRing)
                {
                    if (item.id == "oPotion")
                    {
                        potionRing = item;
                        break;
                    }
                }

                if (potionRing == null)
                {
                    return;
                }

                if (this.isPoisoned)
                {
                    Item item = this.SearchItem(ItemData.getItemId("pUnPoison"));

                    if (item != null)
                    {
                        this.UseItem(item);
                        Item.FallDownRevision(potionRing);

                        continue;
                    }
                }

                if (this.isConfused)
                {
                    Item item = this.SearchItem(ItemData.getItemId("pConfuse"));

                    if (item != null)
                    {
                        this.UseItem(item);
                        Item.FallDownRevision(potionRing);

                        continue;
                    }
                }

                if (this.isIllusion)
                {
                    Item item = this.SearchItem(ItemData.getItemId("pUnIllusion"));

                    if (item != null)
                    {
                        this.UseItem(item);
                        Item.FallDownRevision(potionRing);

                        continue;
                    }
                }

                return;
            }
        }

        /// <summary>
        /// Calls the item's effect, then uses up one from the stack, removing the entry when it was
        /// the last.
        /// </summary>
        private void UseItem(Item item)
        {
            item.Use();

            if (item.count > 1)
            {
                item.count--;
            }
            else
            {
                this.items.Remove(item);
            }
        }

        /// <summary>
        /// Called once per turn. Each active boost loses one turn; on reaching 0 an expiry message
        /// is logged and the info window is flagged to redraw.
        /// </summary>
        public void ResumeTempStatus()
        {
            if (this.tempApTurn > 0)
            {
                if (--this.tempApTurn == 0)
                {
                    game.AddLog(StringResource.GetString("GameExpireUpAP"));
                    game.isUpdateInfoWindow = true;
                }
            }

            if (this.tempAcTurn > 0)
            {
                if (--this.tempAcTurn == 0)
                {
                    game.AddLog(StringResource.GetString("GameExpireUpAC"));
                    game.isUpdateInfoWindow = true;
                }
            }

            if (this.tempAgTurn > 0)
            {
                if (--this.tempAgTurn == 0)
                {
                    game.AddLog(StringResource.GetString("GameExpireUpAG"));
                    game.isUpdateInfoWindow = true;
                }
            }
        }

        /// <summary>
        /// At most one status recovers per call: the first flag in the order below that passes its
        /// roll returns at once. The chance per roll is luck / 2000, so luck 50 gives 0.025 and
        /// luck 99 gives 0.0495.
        /// </summary>
        public void ResumeStatus()
        {
            double rate = this.LuckPoint / 100.0 / 20.0;

            // An oUnsleep ring wakes the player with no roll. Waking, here or below, also clears
            // illusion.
            if (this.isSleep && game.player.isEquipRing("oUnsleep"))
            {
                this.isSleep = false;
                this.isIllusion = false;
                game.AddLog(StringResource.GetString("GameResumeNod"));
                return;
            }

            if (this.isSleep && (game.random.NextDouble() < rate))
            {
                this.isSleep = false;
                this.isIllusion = false;
                game.AddLog(StringResource.GetString("GameResumeSleep"));
                return;
            }

            if (this.isParalyzed && (game.random.NextDouble() < rate))
            {
                this.isParalyzed = false;
                game.AddLog(StringResource.GetString("GameResumeParalyzed"));
                return;
            }

            if (this.isPoisoned && (game.random.NextDouble() < rate))
            {
                this.isPoisoned = false;
                game.AddLog(StringResource.GetString("GameResumePoisoned"));
                return;
            }

            if (this.isConfused && (game.random.NextDouble() < rate))
            {
                this.isConfused = false;
                game.AddLog(StringResource.GetString("GameResumeConfused"));
                return;
            }

            if (this.isIllusion && (game.random.NextDouble() < rate))
            {
                this.isIllusion = false;
                game.AddLog(StringResource.GetString("GameResumeIllusion"));
                return;
            }

            if (this.isSealed && (game.random.NextDouble() < rate))
            {
                this.isSealed = false;
                game.AddLog(StringResource.GetString("GameResumeSealed"));
                return;
            }

            if (this.isSlow && (game.random.NextDouble() < rate))
            {
                this.isSlow = false;
                game.AddLog(StringResource.GetString("GameResumeSlow"));
                return;
            }

            if (this.isFast && (game.random.NextDouble() < rate))
            {
                this.isFast = false;
                game.AddLog(StringResource.GetString("GameResumeFast"));
                return;
            }

            if (this.isInvisible && (game.random.NextDouble() < rate))
            {
                this.isInvisible = false;

                // The recovery message is only logged when the player is no longer unseen; an
                // oUnseen ring keeps the state quietly.
                if (!this.isUnseen)
                {
                    game.AddLog(StringResource.GetString("GameResumeInvisible"));
                    game.isUpdateInfoWindow = true;
                }

                return;
            }
        }

        /// <summary>
        /// Picks one inventory entry at random. If it is equipped, nothing is lost this time and
        /// there is no second pick, so the chance of a loss equals the share of unequipped entries.
        /// A lost stack goes whole.
        /// </summary>
        public void randomDropItem()
        {
            if (this.items.Count == 0)
            {
                return;
            }

            int index = game.random.Next(this.items.Count);
            Item lostItem = this.items[index];

            if (lostItem.isEquip)
            {
                return;
            }

            this.items.Remove(lostItem);

            game.AddLog(string.Format(StringResource.GetString("GameLostItem"), ItemData.get(lostItem.itemId).name));

            return;
        }

        /// <summary>
        /// During stair and exit transitions the player is drawn as a square whose half-size
        /// follows gameModeFrame over 60 frames: growing from 0 to radius on StairsOut, shrinking
        /// from radius to 0 otherwise. For example, frame 30 gives half the radius. Otherwise the
        /// sprite is drawn with its status or facing marker.
        /// </summary>
        public override void Draw(DrawContext dc)
        {
            // Unseen characters are drawn as an outline, both in the square and presumably in
            // base.Draw, which reads isOutline.
            this.isOutline = this.isUnseen;

            if (game.gameMode == GameMode.StairsIn || 
                game.gameMode == GameMode.StairsOut ||
                game.gameMode == GameMode.ExitIn)
            {
                float rad;

                if (game.gameMode == GameMode.StairsOut)
                {
                    rad = this.radius * (game.gameModeFrame / 60f);
                }
                else
                {
                    rad = this.radius * (1.0f - game.gameModeFrame / 60f);
                }

                Rectangle rect = new Rectangle();

                rect.x = (int)(this.dispCenterPosition.x - rad);
                rect.y = (int)(this.dispCenterPosition.y - rad);
                rect.width = (int)(rad * 2.0f);
                rect.height = (int)(rad * 2.0f);

                if (isOutline)
                {
                    dc.DrawRectOutline(rect, this.color);
                }
                else
                {
                    dc.DrawRect(rect, this.color);
                }
            }
            else
            {
                this.moveDelta += this.viewDelta;

                base.Draw(dc);

                // Markers sit 11 units right and 11 units up (negative y) from the sprite centre.
                Vector2 center = this.dispCenterPosition + new Vector2(11, -11);

                if (this.isSleep)
                {
                    Vector2 half = new Vector2(dc.texArrow.rect.width, dc.texArrow.rect.height) * 0.5f;
                    Vector2 half2 = new Vector2(dc.texRing.rect.width, dc.texRing.rect.height) * 0.5f * 0.4f;

                    dc.Draw(dc.texRing, center, this.textColor.ToColor() * this.alpha, 0, half, 0.2f);
                    dc.DrawString("Z", center - half * 0.5f * 0.4f + half2 * 0.5f, this.textColor.ToColor() * this.alpha, 0.5f, TextAnchor.MiddleCenter);
                }
                else
                {
                    // Converts the 16-bit facing to radians, so 16384 becomes pi/2 and 32768
                    // becomes pi.
                    dc.Draw(dc.texArrow, center, this.textColor.ToColor() * this.alpha, 2.0f * Mathf.PI * (this.dispDir & 0xFFFF) / 65536, new Vector2(dc.texArrow.rect.width / 2, dc.texArrow.rect.height / 2), 0.2f);
                }

                this.moveDelta -= this.viewDelta;
            }
        }

        /// <summary>
        /// Splits a drag into equal sub-steps no longer than 31 units, just under half a 64-unit
        /// tile, so each OnMoveSub crosses the ±32 step line at most once. For example, a length of
        /// 70 gives floor(70 / 31) + 1 = 3 steps of about 23.3; a length of 0 gives one zero step.
        /// </summary>
        public void OnMove(FVector2 delta)
        {
            float magnitude = delta.magnitude;
            float step = 32 - 1;

            int loop = Mathf.FloorToInt(magnitude / step) + 1;

            for (int i = 0; i < loop; i++)
            {
                this.OnMoveSub(delta / loop);
            }
        }

        /// <summary>
        /// Applies one sub-step. It reverses the step when confused, updates the facing, moves
        /// localPosition with wall sliding, then turns a crossing of half a tile into a tile step
        /// or a melee attack.
        /// </summary>
        private void OnMoveSub(FVector2 delta)
        {
            if (this.isConfused)
            {
                delta = -delta;
            }

            if (delta.magnitude > 0.5f)
            {
                // atan2 gives -pi..pi; scaled to 65536 per turn and shifted by 32768, a step
                // toward +x gives 32768. Steps of 0.5 or less keep the old facing, so jitter does
                // not spin the marker.
                this.dir = (int)(32768 + Mathf.Atan2(delta.y, delta.x) * 65536 / (2.0f * Mathf.PI));
            }

            // Tries the full move first, then the x part alone, then the y part alone; a blocked
            // axis is simply dropped.
            if (!isHitMapRectangle(this.centerPosition + this.localPosition + delta, this.radius))
            {
                this.localPosition += delta;
            }
            else if (!isHitMapRectangle(this.centerPosition + this.localPosition + new FVector2(delta.x, 0), this.radius))
            {
                this.localPosition.x += delta.x;

                // After an x-only move, if the y move would be free with x centred on the tile and
                // the motion is mostly vertical, x is pulled toward 0 by |delta.y|. This lines the
                // player up with a vertical passage. Example: x 12 after the move and delta.y -6
                // gives x 6.
                if (!isHitMapRectangle(this.centerPosition + new FVector2(0, this.localPosition.y) + new FVector2(0, delta.y), this.radius))
                {
                    if (Mathf.Abs(delta.x) < Mathf.Abs(delta.y))
                    {
                        if (this.localPosition.x > 0)
                        {
                            this.localPosition.x = Mathf.Max(0, this.localPosition.x - Mathf.Abs(delta.y));
                        }
                        else
                        {
                            this.localPosition.x = Mathf.Min(0, this.localPosition.x + Mathf.Abs(delta.y));
                        }
                    }
                }
            }
            else if (!isHitMapRectangle(this.centerPosition + this.localPosition + new FVector2(0, delta.y), this.radius))
            {
                this.localPosition.y += delta.y;

                // The mirror case: after a y-only move in mostly horizontal motion, y is pulled
                // toward 0 by |delta.x| when x would be free from a centred y.
                if (!isHitMapRectangle(this.centerPosition + new FVector2(this.localPosition.x, 0) + new FVector2(delta.x, 0), this.radius))
                {
                    if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                    {
                        if (this.localPosition.y > 0)
                        {
                            this.localPosition.y = Mathf.Max(0, this.localPosition.y - Mathf.Abs(delta.x));
                        }
                        else
                        {
                            this.localPosition.y = Mathf.Min(0, this.localPosition.y + Mathf.Abs(delta.x));
                        }
                    }
                }
            }

            bool isMoved = false;

            // Beyond half a tile the character moves into the next cell. localPosition is shifted
            // by a whole tile so the drawn position does not jump: -33 becomes 31.
            if (this.localPosition.x < -32)
            {
                // While paralyzed or asleep, the drag uses up the turn and the offset snaps back
                // to the tile centre without moving.
                if (this.isParalyzed || this.isSleep)
                {
                    this.isTurnAction = true;
                    this.localPosition.x = 0;
                }
                else
                {
                    this.mapPosition.x--;

                    // The cell is changed first so getMonster can look at the target. If a monster
                    // is there, the change is undone and the drag becomes an attack instead of a
                    // move.
                    game.targetMonster = game.getMonster(this.mapPosition);

                    if (game.targetMonster != null)
                    {
                        this.mapPosition.x++;
                        this.StartAttackMonster();
                        return;
                    }

                    this.isTurnAction = true;
                    this.localPosition.x += 64;
                    isMoved = true;
                }
            }
            else if (this.localPosition.x > 32)
            {
                if (this.isParalyzed || this.isSleep)
                {
                    this.isTurnAction = true;
                    this.localPosition.x = 0;
                }
                else
                {
                    this.mapPosition.x++;

                    game.targetMonster = game.getMonster(this.mapPosition);

                    if (game.targetMonster != null)
                    {
                        this.mapPosition.x--;
                        this.StartAttackMonster();
                        return;
                    }

                    this.isTurnAction = true;
                    this.localPosition.x -= 64;
                    isMoved = true;
                }
            }

            // The empty branch skips the y checks whenever isTurnAction is already true, whether
            // set by the x step just above or left set earlier, so one call takes at most one tile
            // step.
            if (this.isTurnAction)
            {

            }
            else if (this.localPosition.y < -32)
            {
                if (this.isParalyzed || this.isSleep)
                {
                    this.isTurnAction = true;
                    this.localPosition.y = 0;
                }
                else
                {
                    this.mapPosition.y--;

                    game.targetMonster = game.getMonster(this.mapPosition);

                    if (game.targetMonster != null)
                    {
                        this.mapPosition.y++;
                        this.StartAttackMonster();
                        return;
                    }

                    this.isTurnAction = true;
                    this.localPosition.y += 64;
                    isMoved = true;
                }
            }
            else if (this.localPosition.y > 32)
            {
                if (this.isParalyzed || this.isSleep)
                {
                    this.isTurnAction = true;
                    this.localPosition.y = 0;
                }
                else
                {
                    this.mapPosition.y++;

                    game.targetMonster = game.getMonster(this.mapPosition);

                    if (game.targetMonster != null)
                    {
                        this.mapPosition.y--;
                        this.StartAttackMonster();
                        return;
                    }

                    this.isTurnAction = true;
                    this.localPosition.y -= 64;
                    isMoved = true;
                }
            }

            // Plays a sound only when a tile step really happened; blocked steps and attacks do
            // not get here.
            if (isMoved)
            {
                game.SetEndPrompt(MyGame.Prompt.DragMove);

                // The stairs, the Hole (the way out) and the shop match the branches in
                // OnAction. Entering one only logs and plays a sound; the action itself needs
                // OnAction.
                if (game.map[this.mapPosition] == (int)Map.Type.UpStairs)
                {
                    game.AddLog(StringResource.GetString("GameUpStairs"));
                    SoundManager.instance.PlaySe(Se.float1);
                }
                else if (game.map[this.mapPosition] == (int)Map.Type.DownStairs)
                {
                    game.AddLog(StringResource.GetString("GameDownStairs"));
                    SoundManager.instance.PlaySe(Se.float1);
                }
                else if (game.map[this.mapPosition] == (int)Map.Type.Hole)
                {
                    game.AddLog(StringResource.GetString("GameExit"));
                    SoundManager.instance.PlaySe(Se.float1);
                }
                else if (game.map[this.mapPosition] == (int)Map.Type.Shop)
                {
                    game.AddLog(StringResource.GetString("GameShop"));
                    SoundManager.instance.PlaySe(Se.float1);
                }
                else
                {
                    SoundManager.instance.PlaySe(Se.micro2);
                }
            }
        }

        /// <summary>
        /// Switches the game into attack mode from frame 0. The drag offset is folded into
        /// moveDelta, so the sprite stays where it was drawn while the logical position snaps to
        /// the tile centre. targetVector keeps the direction of the lunge.
        /// </summary>
        private void StartAttackMonster()
        {
            game.gameMode = GameMode.Attack;
            game.gameModeFrame = 0;
            SoundManager.instance.PlaySe(Se.hit2);

            this.targetVector = this.localPosition;
            this.moveDelta += this.targetVector;
            this.localPosition = Vector2.zero;
        }

        /// <summary>
        /// Starts a flow using the most recent acceleration sample. Only a sample longer than 15
        /// sets a new velocity, at half its size; weaker flicks keep the current velocity, which
        /// Update keeps damping.
        /// </summary>
        public void OnFlow()
        {
            Vector2 accel = Vector2.zero;
            int lastIndex = this.accelList.Count - 1;

            if (lastIndex >= 0)
            {
                accel = this.accelList[lastIndex];
            }

            if (accel.magnitude > 15.0f)
            {
                this.velocity = accel * 0.5f;
            }

            this.isFlow = true;
        }

        /// <summary>
        /// Ends a drag: the offset moves into moveDelta for display and the facing snaps to the
        /// nearest quarter turn. Adding 8192 (an eighth) and keeping only the top two bits rounds,
        /// so 30000 becomes 38192 &amp; 49152 = 32768.
        /// </summary>
        public void OnStop()
        {
            this.moveDelta += this.localPosition;
            this.localPosition = Vector2.zero;
            this.dir = (this.dir + 8192) & 49152;
        }

        /// <summary>
        /// Returns true when the tile's action was handled; false means the tap counts as a rest
        /// request.
        /// </summary>
        public bool OnAction()
        {
            if (this.isSleep)
            {
                game.isRestClicked = true;
                return false;
            }

            // UpStairs goes one floor up, DownStairs one floor down, the Hole is the way out, Exit
            // only logs, Shop opens the shop. Any other tile, or sleeping, counts as resting and
            // returns false.
            if (game.map[this.mapPosition] == (int)Map.Type.UpStairs)
            {
                game.ChangeFloor(game.floorLevel + 1);
                return true;
            }

            if (game.map[this.mapPosition] == (int)Map.Type.DownStairs)
            {
                // The prompt is set before the floor change, unlike the UpStairs branch.
                game.SetEndPrompt(MyGame.Prompt.Stairs);
                game.ChangeFloor(game.floorLevel - 1);
                return true;
            }

            if (game.map[this.mapPosition] == (int)Map.Type.Hole)
            {
                // While unseen the exit is refused silently, but the call still counts as handled.
                if (!this.isUnseen)
                {
                    game.SetEndPrompt(MyGame.Prompt.Exit);
                    game.ExitDungeon();
                }

                return true;
            }

            if (game.map[this.mapPosition] == (int)Map.Type.Exit)
            {
                game.AddLog(StringResource.GetString("GameEnter"));
                return true;
            }

            if (game.map[this.mapPosition] == (int)Map.Type.Shop)
            {
                game.isOpenMenu = true;
                // Folds the drag offset into moveDelta before the menu opens, as OnStop does.
                game.player.moveDelta += game.player.localPosition;
                game.player.localPosition = Vector2.zero;
                return true;
            }

            game.isRestClicked = true;
            return false;
        }

        /// <summary>
        /// Faces a screen point using the same angle formula as OnMoveSub, snapped to a quarter
        /// turn. While confused the facing is turned half a turn away; the mask keeps it within the
        /// four quarter values.
        /// </summary>
        public void OnTurn(FVector2 targetPositon)
        {
            FVector2 direction = targetPositon - this.centerPosition;

            this.dir = (int)(32768 + Mathf.Atan2(direction.y, direction.x) * 65536 / (2.0f * Mathf.PI));
            this.dir = (this.dir + 8192) & 49152;

            if (this.isConfused)
            {
                this.dir = (this.dir + 32768) & 49152;
            }
        }

        /// <summary>
        /// Resolves one hit on game.targetMonster, melee or thrown depending on game.throwItem. The
        /// monster's agility is its dodge chance in percent, so agility 30 means Next(100) &lt; 30
        /// misses three times in ten.
        /// </summary>
        public void AttackMonster()
        {
            if (game.random.Next(100) < game.targetMonster.Agility)
            {
                if (game.throwItem != null)
                {
                    game.AddLog(string.Format(StringResource.GetString("AttackMonsterThrowNoDamage"), game.targetMonster.Name));
                }
                else
                {
                    game.AddLog(string.Format(StringResource.GetString("AttackMonsterThrowDodged"), game.targetMonster.Name));
                }
            }
            else
            {
                int damagePoint;

                // 投擲する場合
                if (game.throwItem != null)
                {
                    // Throws start from AttackPointThrow; an arrow thrown by hand instead of from
                    // a bow does a flat 2.
                    int ap = AttackPointThrow;

                    if (game.throwItem.itemKind == ItemKind.Arrow)
                    {
                        if (game.throwByHand)
                        {
                            ap = 2;
                        }
                    }

                    if (game.throwItem.revision < 0)
                    {
                        // A negative revision makes a thrown item hit harder: revision -1 gives ap
                        // * 150 / 100, so 10 becomes 15.
                        ap = (ap * (100 - (game.throwItem.revision * 50))) / 100;
                    }

                    // Damage is 80% to just under 120% of ap, because the upper bound of Next is
                    // exclusive, less the target's armour. For ap 10 against armour 3 this gives
                    // 8..11 - 3, so 5 to 8.
                    damagePoint = game.random.Next((ap * 80) / 100, (ap * 120) / 100) - game.targetMonster.ArmorClass;

                    if (damagePoint > 0)
                    {
                        game.AddLog(string.Format(StringResource.GetString("GameDamage"), game.targetMonster.Name, damagePoint.ToString()));
                    }
                }
                else
                {
                    damagePoint = game.random.Next((this.AttackPoint * 80) / 100, (this.AttackPoint * 120) / 100) - game.targetMonster.ArmorClass;

                    // A melee blow that does not get past the armour can still graze for 1, with
                    // chance 1 in the target's armour class. Thrown items get no such graze.
                    if (damagePoint <= 0)
                    {
                        if (game.random.Next(game.targetMonster.ArmorClass) == 0)
                        {
                            damagePoint = 1;
                            game.AddLog(string.Format(StringResource.GetString("AttackMonsterDamage0"), game.targetMonster.Name, damagePoint.ToString()));
                        }
                        else
                        {
                            game.AddLog(string.Format(StringResource.GetString("AttackMonsterNoDamage"), game.targetMonster.Name));
                        }
                    }
                    else
                    {
                        game.AddLog(string.Format(StringResource.GetString("AttackMonsterDamage"), game.targetMonster.Name, damagePoint.ToString()));
                    }
                }

                // Damage and the floating number only happen for positive damage; a zero or
                // negative result leaves the monster untouched.
                if (damagePoint > 0)
                {
                    game.targetMonster.Attacked(damagePoint);
                    this.CreateMonsterDamageEffectNumber(game.targetMonster, damagePoint);
                }

                // Gear wear is rolled after every attack that was not dodged, whether or not it
                // did damage.
                this.TryWeaponBowRingFallDown();

                // 投擲で敵を倒していない場合
                if (!game.targetMonster.isDead && (game.throwItem != null))
                {
                    switch (game.throwItem.id)
                    {
                        case "pHeal":
                            {
                                int healPoint = game.random.Next(5, 16);
                                game.targetMonster.GetHp(healPoint, true);
                            }
                            break;

                        case "pHealBig":
                            {
                                int healPoint = game.random.Next(45, 56);
                                game.targetMonster.GetHp(healPoint, true);
                            }
                            break;

                        case "wArrowPoison":
                        case "pPoison":
                            {
                                game.targetMonster.isPoisoned = true;
                                game.AddLog(string.Format(StringResource.GetString("AttackMonsterThrowPoison"), game.targetMonster.Name));
                            }
                            break;

                        case "pUnPoison":
                            {
                                game.targetMonster.isPoisoned = false;
                                game.AddLog(string.Format(StringResource.GetString("AttackMonsterThrowUnPoison"), game.targetMonster.Name));
                            }
                            break;

                        case "pConfuse":
                        case "pIllusion":
                            {
                                game.targetMonster.isConfused = true;
                                game.AddLog(string.Format(StringResource.GetString("AttackMonsterThrowConfused"), game.targetMonster.Name));
                            }
                            break;

                        case "pUnIllusion":
                            {
                                game.targetMonster.isConfused = false;
                                game.AddLog(string.Format(StringResource.GetString("AttackMonsterThrowUnIllusion"), game.targetMonster.Name));
                            }
                            break;

                        case "pUnseen":
                        // Any other item, pUnseen included, has no extra effect; a no-damage
                        // message is added only when the hit did nothing.
                        default:
                            if (damagePoint <= 0)
                            {
                                game.AddLog(string.Format(StringResource.GetString("AttackMonsterThrowNoDamage"), game.targetMonster.Name));
                            }
                            break;
                    }
                }
            }
        }

        // 武器，弓，指輪の攻撃時の耐久性判定
        public void TryWeaponBowRingFallDown()
        {
            // The weapon and bow wear only in melee, when nothing is thrown; each equipped ring
            // wears on any attack. With only a bow equipped, equipWeapon and equipBow return the
            // same item, so it gets both rolls.
            Item weapon = this.equipWeapon;

            if (weapon != null)
            {
                if (game.throwItem == null)
                {
                    if (game.random.NextDouble() < MyGame.fallDownRatio)
                    {
                        Item.FallDownRevision(weapon);
                    }
                }
            }

            Item bow = this.equipBow;

            if (bow != null)
            {
                if (game.throwItem == null)
                {
                    if (game.random.NextDouble() < MyGame.fallDownRatio)
                    {
                        Item.FallDownRevision(bow);
                    }
                }
            }

            foreach (Item ring in this.equipRing)
            {
                if (game.random.NextDouble() < MyGame.fallDownRatio)
                {
                    Item.FallDownRevision(ring);
                }
            }
        }

        /// <summary>
        /// A single wear roll for the equipped bow, with no thrown-item check.
        /// </summary>
        public void TryBowFallDown()
        {
            Item item = this.equipBow;

            if (item != null)
            {
                if (game.random.NextDouble() < MyGame.fallDownRatio)
                {
                    Item.FallDownRevision(item);
                }
            }
        }

        /// <summary>
        /// Separate wear rolls for the equipped armour and shield, each at MyGame.fallDownRatio.
        /// </summary>
        public void TryArmorShieldFallDown()
        {
            Item armor = this.equipArmor;

            if (armor != null)
            {
                if (game.random.NextDouble() < MyGame.fallDownRatio)
                {
                    Item.FallDownRevision(armor);
                }
            }

            Item shield = this.equipShield;

            if (shield != null)
            {
                if (game.random.NextDouble() < MyGame.fallDownRatio)
                {
                    Item.FallDownRevision(shield);
                }
            }
        }

        /// <summary>
        /// Floats the damage number over the monster, pointing along the direction from the
        /// player's cell to the monster's cell.
        /// </summary>
        public void CreateMonsterDamageEffectNumber(Monster m, int damagePoint)
        {
            Dir4 dir = Dir4Vector.getDir(m.mapPosition - this.mapPosition);
            game.effects.Add(Effect.CreateEffectNumber(m.dispCenterPosition, dir, damagePoint, new Color(0.0f, 0.5019608f, 1.0f), 0));
        }

        /// <summary>
        /// Takes damage unless the player is already dead. While hp is at or below 0, an equipped
        /// oPotion ring uses carried pHeal potions one at a time, wearing the ring each time, until
        /// hp is positive or the ring or potions run out. hp still at or below 0 afterwards means
        /// death.
        /// </summary>
        public void Attacked(int attackPoint)
        {
            if (this.hp == 0)
            {
                return;
            }

            this.hp -= attackPoint;
            this.color = Color.red;
            SoundManager.instance.PlaySe(Se.hit1);

            while (this.hp <= 0)
            {
                Item potionRing = null;

                foreach (Item item in this.equipRing)
                {
                    if (item.id == "oPotion")
                    {
                        potionRing = item;
                        break;
                    }
                }

                if (potionRing == null)
                {
                    break;
                }

                {
                    Item item = this.SearchItem(ItemData.getItemId("pHeal"));

                    if (item == null)
                    {
                        break;
                    }

                    this.UseItem(item);
                    Item.FallDownRevision(potionRing);
                }
            }

            // At 7 hp or less, after any auto-healing, the camp prompt is started.
            if (this.hp <= 7)
            {
                game.SetStartPrompt(MyGame.Prompt.Camp);
            }

            if (this.hp <= 0)
            {
                this.hp = 0;

                // Measures the name in display cells: printable ASCII is 1, anything else 2. A
                // ten-letter ASCII name measures 10 and gets a single death line; more than 18
                // cells splits the message across two log lines.
                int nameWidth = 0;

                foreach (char ch in this.name)
                {
                    if (ch >= '!' && ch <= '~')
                    {
                        nameWidth++;
                    }
                    else
                    {
                        nameWidth += 2;
                    }
                }

                if (nameWidth > 18)
                {
                    game.AddLog("  " + StringResource.GetString("GamePlayerDead1"));
                    game.AddLog(string.Format(StringResource.GetString("GamePlayerDead0"), this.name));
                }
                else
                {
                    game.AddLog(string.Format(StringResource.GetString("GamePlayerDead0"), this.name) + " " + StringResource.GetString("GamePlayerDead1"));
                }

                game.infoWindow = InfoWindow.Log;
                game.isUpdateInfoWindow = true;

                // Starts the death timeline that Update runs, and folds the drag offset into
                // moveDelta so the body stays where it was drawn.
                this.deadFrame = 0;
                this.moveDelta += this.localPosition;
                this.localPosition = Vector2.zero;
            }
        }

        /// <summary>
        /// Adds the gain, then levels up as often as the remaining exp allows, spending NeedExp for
        /// the current level each time. Example: level 1 with exp 0 gaining 12 costs 5 to reach
        /// level 2 with 7 left, then 5 more to reach level 3 with 2 left; level 3 needs 10, so it
        /// stops.
        /// </summary>
        public void GetExp(int getExp)
        {
            game.AddLog(string.Format(StringResource.GetString("GamePlayerGetExp"), getExp.ToString()));

            this.exp += getExp;
            this.totalExp += getExp;

            while (this.exp >= NeedExp(this.level))
            {
                this.exp -= NeedExp(this.level);

                // At levelMax the level stays put, but the loop still spends the exp, logs, raises
                // hpMax and shows the effect.
                if (this.level < levelMax)
                {
                    this.level++;
                }

                game.AddLog(StringResource.GetString("GamePlayerLevelUp"));

                // Uses the new level, so reaching level 2 or 3 adds 1 and reaching level 10 adds
                // 5.
                this.hpMax += this.level / 2;

                if (this.hpMax >= levelMax)
                {
                    this.hpMax = levelMax;
                }

                game.effects.Add(Effect.CreateEffectMessage(this.dispCenterPosition, "LEVEL UP!", new Color(0.0f, 1.0f, 0.5019608f)));
                game.SetStartPrompt(MyGame.Prompt.Info);
            }
        }

        /// <summary>
        /// Adds hp and clamps it to hpMax. There is no lower clamp, so a negative amount is applied
        /// as given.
        /// </summary>
        public void GetHp(int getHp, bool isLog)
        {
            if (isLog)
            {
                game.AddLog(string.Format(StringResource.GetString("GamePlayerGetHp"), getHp.ToString()));
            }

            this.hp += getHp;

            if (this.hp > this.hpMax)
            {
                this.hp = this.hpMax;
            }
        }

        /// <summary>
        /// Adds gold and clamps it to goldMax; only the upper bound is enforced.
        /// </summary>
        public void GetGold(int getGold, bool isLog)
        {
            if (isLog)
            {
                game.AddLog(string.Format(StringResource.GetString("GamePlayerGetGold"), getGold.ToString()));
            }

            this.gold += getGold;

            if (this.gold > goldMax)
            {
                this.gold = goldMax;
            }
        }

        /// <summary>
        /// Adds food and clamps it to foodMax; only the upper bound is enforced.
        /// </summary>
        public void GetFood(int getFood, bool isLog)
        {
            if (isLog)
            {
                game.AddLog(string.Format(StringResource.GetString("GamePlayerGetFood"), getFood.ToString()));
            }

            this.food += getFood;

            if (this.food > foodMax)
            {
                this.food = foodMax;
            }
        }

        /// <summary>
        /// First inventory entry with this numeric item id, or null if none. Callers get the id
        /// from ItemData.getItemId.
        /// </summary>
        public Item SearchItem(int itemId)
        {
            foreach (Item item in this.items)
            {
                if (item.itemId == itemId)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
