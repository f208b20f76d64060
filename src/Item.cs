/*
 * Represents an item both as a tile lying on the map and as an entry in the player's inventory,
 * with static arrays of preset shop stock. The constructor turns a string id into a numeric
 * itemId, and nearly every property looks that id up in ItemData again on each access, so itemId
 * drives all derived values. Update waits until the player's display rectangle overlaps the item,
 * hands it to the player, then plays a fly-to-player animation before flagging it for removal. Use
 * branches on the item's kind, acting at once or switching game.gameMode to a mode that later
 * frames finish. The static revision helpers raise or lower equipped items.
 */
namespace Metrogue {
    /// <summary>
    /// アイテム
    /// </summary>
    [System.Serializable]
    public class Item :
        ActiveTile,
        System.Collections.Generic.IComparer<Item> {
        /// <summary>
        /// 取得時のフレーム
        /// </summary>
        public int getFrame;

        /// <summary>
        /// アイテムID
        /// </summary>
        public int itemId;

        /// <summary>
        /// リビジョン番号
        /// </summary>
        public int revision;

        /// <summary>
        /// 持ち数（お金の場合は金額）
        /// </summary>
        public int count;

        /// <summary>
        /// 装備中
        /// </summary>
        public bool isEquip;

        /// <summary>
        /// 在庫数（0なら無限）
        /// </summary>
        public int stockCount;

        /// <summary>
        /// 取得したターン
        /// </summary>
        public int getTurn;

        /// <summary>
        /// 鑑定済みか
        /// </summary>
        public bool isIdentified = true;

        /// <summary>
        /// アイテム手配盤アイテム。
        /// </summary>
        public static Item[] shopStandardItems0 = new Item[]{
            new Item("food",100,0),
            new Item("food",1000,0),
            new Item("pHeal",5,0),
            new Item("pUnPoison",5,0)
        };

        /// <summary>
        /// アイテム手配盤アイテム。
        /// </summary>
        public static Item[] shopStandardItems1 = new Item[]{
            new Item("food",100,0),
            new Item("food",1000,0),
            new Item("pHeal",5,0),
            new Item("pHealBig",5,0),
            new Item("pUnPoison",5,0)
        };

        /// <summary>
        /// ショップ商品。
        /// </summary>
        public static Item[] shopGroundItems = new Item[]{
            new Item("aHungry",1,0),
            new Item("aResurrect",1,0),
        };

        /// <summary>
        /// ショップ商品。
        /// </summary>
        public static Item[] shopEquipItems0 = new Item[]{
            new Item("wClub",1,0),
            new Item("arLeather",1,0),
            new Item("shLeather",1,0)
        };

        /// <summary>
        /// ショップ商品。
        /// </summary>
        public static Item[] shopEquipItems1 = new Item[]{
            new Item("wShortSword",1,0),
            new Item("arMail",1,0),
            new Item("shWood",1,0)
        };

        /// <summary>
        /// ショップ商品。
        /// </summary>
        public static Item[] shopEquipItems2 = new Item[]{
            new Item("wLongSword",1,0),
            new Item("arScale",1,0),
            new Item("shScale",1,0)
        };

        /// <summary>
        /// ショップ商品。
        /// </summary>
        public static Item[] shopEquipItems3 = new Item[]{
            new Item("wBladeSword",1,0),
            new Item("arChainMail",1,0),
            new Item("shSteel",1,0)
        };

        /// <summary>
        /// デフォルトコンストラクタ。
        /// </summary>
        public Item() {
            // Only radius is set here; itemId keeps its default of 0, which Update treats like the
            // GetGold pickup case.
            radius = 20;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public Item(string id,int count,int revision) {
            radius = 20;
            // The static shop arrays call this constructor when the class is first initialized, so
            // these ItemData lookups run at that point.
            itemId = ItemData.getItemId(id);
            // kindInfo derives its kind from itemId, so this line must come after itemId is set;
            // the current and target colors both start at the kind's color.
            targetColor = color = kindInfo.color;
            this.count = count;
            this.revision = revision;
        }


        public Item Clone() {
            // MemberwiseClone makes a shallow copy, so value fields such as count, revision and
            // radius can change on the clone without touching this item.
            return (Item)MemberwiseClone();
        }

        /// <summary>
        /// ソートのため。
        /// </summary>
        public int Compare(Item x,Item y) {
            // Sort order puts identified items before unidentified ones, then orders by itemId,
            // count and revision, each ascending; two unidentified items compare as equal.
            if(x.isIdentified && y.isIdentified) {
                if(x.itemId == y.itemId) {
                    if(x.count == y.count) {
                        // Example: same id and count with revisions 3 and 1 gives 2, so the +1
                        // item sorts first.
                        return x.revision - y.revision;
                    }
                    return x.count - y.count;
                }
                return x.itemId - y.itemId;
            } else if(x.isIdentified) {
                return -1;
            } else if(y.isIdentified) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// アイテム種別
        /// </summary>
        public ItemKind itemKind {
            get {
                // Nothing is cached: each of these properties reads ItemData by itemId on every
                // access, so changing itemId changes every derived value at once.
                return ItemData.get(itemId).kind;
            }
        }

        /// <summary>
        /// アイテム種別情報
        /// </summary>
        public ItemKindInfo kindInfo {
            get {
                return ItemKindInfo.get(itemKind);
            }
        }

        /// <summary>
        /// ID
        /// </summary>
        public string id {
            get {
                return ItemData.get(itemId).id;
            }
        }

        /// <summary>
        /// 攻撃力or防御力
        /// </summary>
        public int ap {
            get {
                return ItemData.get(itemId).ap;
            }
        }

        /// <summary>
        /// パラメータ
        /// </summary>
        public int param {
            get {
                return ItemData.get(itemId).param0;
            }
        }

        /// <summary>
        /// アイテムの色
        /// </summary>
        public UnityEngine.Color itemColor {
            get {
                return ItemData.get(itemId).color;
            }
        }

        /// <summary>
        /// 金額（in）
        /// </summary>
        public int gold {
            get {
                return ItemData.get(itemId).gold;
            }
        }

        /// <summary>
        /// 売却金額
        /// </summary>
        public int sellGold {
            get {
                // Unidentified items sell for 0. Negative-revision items use a fixed game-wide
                // price, because buyGold would return 0 for them.
                if(!isIdentified) return 0;
                if(revision < 0) return MyGame.evilItemSellGold;
                // Example: gold 10, count 5, revision 2 gives buyGold 150, and integer division
                // makes the sell price 37.
                return buyGold / 4;
            }
        }

        /// <summary>
        /// 購入金額
        /// </summary>
        public int buyGold {
            get {
                if(revision < 0) return 0;
                // The price scales with the stack size and adds 50 per revision step; e.g. gold
                // 200, count 1, revision 3 gives 350.
                return gold * count + revision * 50;
            }
        }

        /// <summary>
        /// 絶対値のリビジョン数
        /// </summary>
        public int absRevision {
            get {
                return UnityEngine.Mathf.Abs(revision);
            }
        }

        /// <summary>
        /// 種別名
        /// </summary>
        public string KindName {
            get {
                return ItemKindInfo.get(ItemData.get(itemId).kind).idName;
            }
        }

        /// <summary>
        /// フラグ。
        /// </summary>
        public ItemFlag Flag {
            get {
                return ItemData.get(itemId).flag;
            }
        }

        /// <summary>
        /// フラグが含まれているか。
        /// </summary>
        public bool isFlag(ItemFlag flag) {
            // Returns true when any bit of the argument is present in the item's flags, so a
            // combined argument needs only one matching bit.
            return (Flag & flag) != 0;
        }

        /// <summary>
        /// アイテムの名前。
        /// </summary>
        public string Name {
            get {
                if(!isIdentified) {
                    // Unidentified items show only the kind name plus "?", hiding both the real
                    // name and the revision.
                    return kindInfo.name + "?";
                }
                string name = ItemData.get(itemId).name;
                if(revision > 0) {
                    // Example: revision 2 gives "Name+2". For a negative revision ToString already
                    // carries the minus sign, so -1 gives "Name-1". Zero appends nothing.
                    name += "+" + revision.ToString();
                }
                if(revision < 0) {
                    name += revision.ToString();
                }
                return name;
            }
        }

        /// <summary>
        /// アイテムの名前。
        /// </summary>
        public string NameWithCount {
            get {
                string name = Name;
                // Single items show no count; a stack of 3 becomes "Name [3]".
                if(count > 1) {
                    name += " [" + count.ToString() + "]";
                }
                return name;
            }
        }

        /// <summary>
        /// 装備中マーク。
        /// </summary>
        public string Equip {
            get {
                return isEquip ? "E" : string.Empty;
            }
        }

        /// <summary>
        /// 毎タイミングアップデート
        /// </summary>
        public override void Update() {
            base.Update();
            // getFrame 0 means the item lies on the map waiting to be picked up. Once it is set to
            // 1, every later Update runs this animation branch instead.
            if(getFrame > 0) {
                // Each frame the radius shrinks by 10% and the position moves 3% of the remaining
                // distance toward the player's display center; from 20 the radius is about 0.94
                // after 29 frames.
                radius *= 0.9f;
                FVector2 pos = centerPosition + localPosition;
                pos = FVector2.Lerp(pos,game.player.dispCenterPosition,0.03f);
                // Only localPosition is stored, so the lerped absolute position is turned back
                // into an offset from centerPosition.
                localPosition = pos - centerPosition;
                // getFrame counts from 1 up to 30, so the animation lasts 29 updates before
                // isRemove is set.
                if((++getFrame) >= 30) {
                    isRemove = true;
                }
            } else {
                // No pickup happens during warp-out, while the item menu is open, or while
                // player.isUnseenStore is set.
                if(game.gameMode == GameMode.WarpOut) return;
                if(game.gameMode == GameMode.ItemMenu) return;
                if(game.player.isUnseenStore) return;
                // itemIds 0 and 1 can always be collected because they go to the player's counters
                // through GetGold and GetFood; other items need the inventory to be below
                // maxItemCount.
                if(itemId == 0 || itemId == 1 || game.player.items.Count < MyGame.maxItemCount) {
                    if(dispRectangle.Intersects(game.player.dispRectangleStore)) {
                        // An item whose tile holds a monster is not picked up, even when the
                        // rectangles overlap.
                        if(game.getMonster(mapPosition) == null) {
                            // Setting getFrame first moves the next Update into the animation
                            // branch, so this pickup code runs only once per item.
                            getFrame = 1;
                            leftBottomText = null;
                            if(itemId == 0) {
                                game.player.GetGold(count,true);
                            } else if(itemId == 1) {
                                game.player.GetFood(count,true);
                            } else {
                                game.AddLog(string.Format(StringResource.GetString("GameItemGet"),NameWithCount));
                                // The inventory gets this same instance, the one that goes on
                                // animating on the map, not a copy; getTurn records the turn of
                                // pickup.
                                game.player.items.Add(this);
                                getTurn = game.turnCount;
                            }
                            SoundManager.instance.PlaySe(Se.float2);
                        }
                    }
                }
            }
        }

        public void SetPlayerItem(UnityEngine.Vector2 parentPosition) {
            // Restores the radius the pickup animation shrank, and a rate of 1.0 snaps the item
            // straight onto the parent position.
            radius = 20;
            UpdatePlayerItem(parentPosition,1.0f);
        }



        /// <summary>
        /// プレイヤー装備毎タイミングアップデート
        /// </summary>
        public void UpdatePlayerItem(UnityEngine.Vector2 parentPosition,float rate) {
            UnityEngine.Vector2 pos = dispCenterPosition;
            pos = UnityEngine.Vector2.Lerp(pos,parentPosition,rate);
            // Tiles are 64 units wide. Adding 0.5 before the int truncation rounds a positive
            // coordinate to the nearest tile: x 100 gives 1.5625+0.5, which truncates to tile 2.
            mapPosition = new IVector2((int)(pos.x / 64.0f + 0.5f),(int)(pos.y / 64.0f + 0.5f));
            // Continuing the example, x 100 on tile 2 gives local x = 100 - 128 - 32 = -60, an
            // offset measured from the tile's center.
            localPosition = pos - (UnityEngine.Vector2)mapPosition * 64 - new UnityEngine.Vector2(32.0f,32.0f);
        }

        /// <summary>
        /// 毎タイミング描画
        /// </summary>
        public override void Draw(DrawContext dc) {
            base.Draw(dc);
            // The texture comes from the item's kind, not the individual item; alpha scales white
            // to fade it.
            dc.Draw(kindInfo.texture,dispRectangle,UnityEngine.Color.white * alpha);
        }

        /// <summary>
        /// 投てきする。
        /// </summary>
        public void Throw(bool byHand) {
            // ゲームモードを投げる動作に切り替える
            game.gameMode = GameMode.Throw;
            // The thrown object is a separate clone; the inventory item itself is not moved or
            // changed here.
            game.throwItem = Clone();
            // An item that reached the inventory through pickup still carries the radius shrunk by
            // the animation, so the clone's radius is restored.
            game.throwItem.radius = 20;
            game.throwItem.mapPosition = game.player.mapPosition;
            game.throwItem.localPosition = new UnityEngine.Vector2(0,0);

            // 投てき必要パラメータを設定する
            float speed = 8.0f;
            // The velocity is 8 units per step along the player's facing direction, taken from
            // Dir4Vector.
            game.throwVelocity = speed * (UnityEngine.Vector2)Dir4Vector.get(Dir4Vector.getDir(game.player.dir));
            // Use passes true for the Throw kind and false for arrows.
            game.throwByHand = byHand;
        }

        /// <summary>
        /// 使う。
        /// </summary>
        public bool Use() {
            // Using an item always identifies it first, so the log lines below show its real name.
            if(!isIdentified) {
                isIdentified = true;
            }
            // Returns true for throws, arrows, rods and unsealed scrolls. Potions, sealed scrolls
            // and every other kind end at the final return false.
            switch(itemKind) {
            case ItemKind.Throw:
                game.AddLog(string.Format(StringResource.GetString("GameThrow"),Name));
                Throw(true);
                return true;
            case ItemKind.Arrow:
                game.AddLog(string.Format(StringResource.GetString("GameItemShoot"),Name));
                Throw(false);
                game.player.TryBowFallDown();
                return true;
            case ItemKind.Potion:
                game.AddLog(string.Format(StringResource.GetString("GameItemDrink"),Name));
                switch(id) {
                case "pHeal":
                    // Random.Next excludes its upper bound, so this heals 5 to 15 HP, and the big
                    // potion below heals 45 to 55.
                    game.player.GetHp(game.random.Next(5,16),true);
                    break;
                case "pHealBig":
                    game.player.GetHp(game.random.Next(45,56),true);
                    break;
                case "pPoison":
                    game.player.isPoisoned = true;
                    game.AddLog(StringResource.GetString("GameItemPoison"));
                    break;
                case "pUnPoison":
                    game.player.isPoisoned = false;
                    game.AddLog(StringResource.GetString("GameItemUnPoison"));
                    break;
                case "pConfuse":
                    // This toggles the state, so drinking while confused clears the confusion.
                    game.player.isConfused = !game.player.isConfused;
                    game.AddLog(StringResource.GetString("GameItemConfused"));
                    break;
                case "pIllusion":
                    game.player.isIllusion = true;
                    game.AddLog(StringResource.GetString("GameItemIllusion"));
                    break;
                case "pUnIllusion":
                    game.player.isIllusion = false;
                    game.AddLog(StringResource.GetString("GameItemUnIllusion"));
                    break;
                case "pUnseen":
                    game.player.isInvisible = true;
                    game.AddLog(StringResource.GetString("GameItemInvisible"));
                    game.isUpdateInfoWindow = true;
                    break;
                case "pPower":
                    // Turns are added rather than replaced, so several potions stack their
                    // durations; the same holds for AC and AG below.
                    game.player.tempApTurn += MyGame.tempUpTurn;
                    game.AddLog(StringResource.GetString("GameItemUpAP"));
                    break;
                case "pStrength":
                    game.player.tempAcTurn += MyGame.tempUpTurn;
                    game.AddLog(StringResource.GetString("GameItemUpAC"));
                    break;
                case "pQuick":
                    game.player.tempAgTurn += MyGame.tempUpTurn;
                    game.AddLog(StringResource.GetString("GameItemUpAG"));
                    break;
                default:
                    game.AddLog(StringResource.GetString("GameItemNoEffect"));
                    break;
                }
                break;
            case ItemKind.Rod:
                game.AddLog(string.Format(StringResource.GetString("GameItemSwing"),Name));
                game.effects.Add(
                    Effect.CreateEffectCast(
                        game.player.dispCenterPosition,
                        Dir4Vector.getDir(game.player.dir),itemColor,4));
                // The rod only records its id and enters Rod mode with a frame count of 0; its
                // effect is resolved by whatever handles that mode.
                game.gameMode = GameMode.Rod;
                game.gameModeFrame = 0;
                game.rodItemId = id;
                return true;
            case ItemKind.Scroll:
                game.AddLog(string.Format(StringResource.GetString("GameItemRead"),Name));
                SoundManager.instance.PlaySe(Se.readScroll);
                // A sealed player gets only the log line and falls through to break, so Use
                // returns false; every unsealed path returns true.
                if(game.player.isSealed) {
                    game.AddLog(StringResource.GetString("GameItemSealed"));
                } else {
                    // The scroll ids are tested with separate ifs, but id is fixed, so at most one
                    // branch matches.
                    if(id == "sSleep") {
                        game.effects.Add(Effect.CreateEffectRect(game.player.mapPosition,new UnityEngine.Color(224 / 255.0f,1.0f,1.0f),EffectRectType.Slash));
                        foreach(Monster m in game.getNearMonsters(game.player.mapPosition)) {
                            // Monsters already asleep are skipped, so only newly slept ones are
                            // logged.
                            if(!m.isSleep) {
                                m.isSleep = true;
                                game.AddLog(string.Format(StringResource.GetString("GameItemSleep"),m.Name));
                            }
                        }
                    }
                    if(id == "sIdentify") {
                        game.effects.Add(Effect.CreateEffectRect(
                            game.player.mapPosition,new UnityEngine.Color(1.0f,182 / 255.0f,193 / 255.0f),EffectRectType.Random));
                        foreach(Monster m in game.getNearMonsters(game.player.mapPosition)) {
                            m.isIdentified = true;
                        }
                    }
                    if(id == "sBomb") {
                        game.effects.Add(Effect.CreateEffectRect(game.player.mapPosition,UnityEngine.Color.red,EffectRectType.Rect));
                        foreach(Monster m in game.getNearMonsters(game.player.mapPosition)) {
                            // Damage is rolled per nearby monster; at level 10 this is Next(8,
                            // 11), giving 8 to 10.
                            int damage = game.random.Next(1 + game.player.level * 3 / 4,1 + game.player.level);
                            game.AddLog(string.Format(StringResource.GetString("GameDamage"),m.Name,damage.ToString()));
                            m.Attacked(damage);
                            game.player.CreateMonsterDamageEffectNumber(m,damage);
                        }
                    }
                    if(id == "sWeapon") {
                        // RiseUpRevision handles an empty equipment slot by logging that nothing
                        // is equipped.
                        RiseUpRevision(game.player.equipWeapon);
                        game.effects.Add(Effect.CreateEffectRect(game.player.mapPosition,itemColor,EffectRectType.Gather));
                    }
                    if(id == "sArmor") {
                        RiseUpRevision(game.player.equipArmor);
                        game.effects.Add(Effect.CreateEffectRect(game.player.mapPosition,itemColor,EffectRectType.Gather));
                    }
                    if(id == "sShield") {
                        RiseUpRevision(game.player.equipShield);
                        game.effects.Add(Effect.CreateEffectRect(game.player.mapPosition,itemColor,EffectRectType.Gather));
                    }
                    if(id == "sPhilos") {
                        game.player.isSleep = true;
                        game.AddLog(StringResource.GetString("GameItemDeepSleep"));
                    }
                    if(id == "sDispel") {
                        // The two counts separate three outcomes: nothing cursed was equipped,
                        // nothing was dispelled, or at least one curse was cleared.
                        int cursedItemNum = 0;
                        int dispelledItemNum = 0;
                        foreach(Item item in game.player.items) {
                            if(item.isEquip && item.revision < 0) {
                                cursedItemNum++;
                                // Each cursed equipped item is cleared when roll - (Luck/100 -
                                // 0.5)*0.2 < 0.8. At Luck 50 that is an 80% chance, and each 10
                                // Luck raises it by 2 points. On success the curse flips to a bonus
                                // of the same size, so -2 becomes +2.
                                if(game.random.NextDouble() - (game.player.LuckPoint / 100.0f - 0.5f) * 0.2f < MyGame.dispelRatio) {
                                    game.AddLog(string.Format(StringResource.GetString("GameItemDispelSuccess"),item.Name));
                                    item.revision = -item.revision;
                                    dispelledItemNum++;
                                }
                            }
                        }
                        if(cursedItemNum == 0) {
                            game.AddLog(StringResource.GetString("GameItemNotEquipCursed"));
                        } else if(dispelledItemNum == 0) {
                            game.AddLog(StringResource.GetString("GameItemDispelFailure"));
                        } else {
                            // The info window is refreshed only when some revision actually
                            // changed.
                            game.isUpdateInfoWindow = true;
                        }
                        game.effects.Add(Effect.CreateEffectRect(game.player.mapPosition,itemColor,EffectRectType.Gather));
                    }
                    if(id == "sMonster") {
                        IVector2 candidate = new IVector2(0,0);
                        // Tries up to 100 random offsets, each axis in -3..3 because the upper
                        // bound is exclusive. It skips the player's own tile and accepts a room or
                        // corridor tile with no monster on it.
                        int triesLeft = 100;
                        for(; triesLeft > 0; triesLeft--) {
                            candidate = game.player.mapPosition + new IVector2(game.random.Next(-3,4),game.random.Next(-3,4));
                            if(candidate == game.player.mapPosition) continue;
                            if(game.map[candidate] == (int)Map.Type.Room || game.map[candidate] == (int)Map.Type.Corridor) {
                                if(game.getMonster(candidate) == null) {
                                    break;
                                }
                            }
                        }
                        // If all 100 tries fail, the summon lands on the player's tile; a success
                        // on the last try leaves triesLeft at 1, so that result is kept.
                        if(triesLeft == 0) candidate = game.player.mapPosition;
                        game.summonPosition = candidate;
                        game.effects.Add(Effect.CreateEffectSummon(candidate,itemColor));
                        // Returns before DonePlayerTurn; the MonsterSummon mode reads
                        // summonPosition on later frames.
                        game.gameMode = GameMode.MonsterSummon;
                        game.gameModeFrame = 0;
                        return true;
                    }
                    if(id == "sItem") {
                        IVector2 candidate = new IVector2(0,0);
                        // Same search as sMonster, but the tile must hold no item; the result goes
                        // to drawPosition for ItemDraw mode.
                        int triesLeft = 100;
                        for(; triesLeft > 0; triesLeft--) {
                            candidate = game.player.mapPosition + new IVector2(game.random.Next(-3,4),game.random.Next(-3,4));
                            if(candidate == game.player.mapPosition) continue;
                            if(game.map[candidate] == (int)Map.Type.Room || game.map[candidate] == (int)Map.Type.Corridor) {
                                if(game.getItem(candidate) == null) {
                                    break;
                                }
                            }
                        }
                        if(triesLeft == 0) candidate = game.player.mapPosition;
                        game.drawPosition = candidate;
                        game.effects.Add(Effect.CreateEffectSummon(candidate,itemColor));
                        game.gameMode = GameMode.ItemDraw;
                        game.gameModeFrame = 0;
                        return true;

                    }
                    if(id == "sJump") {
                        // Like summon and item draw, the warp returns early and leaves the turn to
                        // the WarpIn mode.
                        game.gameMode = GameMode.WarpIn;
                        game.gameModeFrame = 0;
                        return true;
                    }
                    if(id == "sNoise") {
                        // This wakes every monster in game.monsters, not only the nearby ones the
                        // other scrolls use.
                        foreach(Monster m in game.monsters) {
                            m.isAwake = true;
                            m.isSleep = false;
                        }
                        game.AddLog(StringResource.GetString("GameItemNoise"));
                    }
                    if(id == "sMap") {
                        game.map.ToFullVisible();
                    }
                    // Every scroll that did not return earlier ends here by resetting the mode to
                    // Normal and ending the player's turn.
                    game.gameMode = GameMode.Normal;
                    game.DonePlayerTurn();
                    return true;
                }
                break;
            default:
                break;
            }
            return false;
        }

        /// <summary>
        /// 装備アイテムのリバイジョンアップ
        /// </summary>
        public static void RiseUpRevision(Item item) {
            // The sound plays even when no item is equipped.
            SoundManager.instance.PlaySe(Se.powerup1);
            if(item != null) {
                // Revision is capped at 9: 8 can rise to 9, and 9 only logs the maximum message.
                if(item.revision < 9) {
                    // line1 is formatted with the name before the increment and line2 after it,
                    // e.g. "Sword+1" and then "Sword+2"; they are logged as line2 first, then
                    // line1.
                    string line1 = string.Format(StringResource.GetString("GameItemRiseUp"),item.Name);
                    item.revision++;
                    string line2 = string.Format(" " + StringResource.GetString("GameItemRiseUp2"),item.Name);
                    game.AddLog(line2);
                    game.AddLog(line1);
                } else {
                    game.AddLog(string.Format(StringResource.GetString("GameItemRiseUpMax"),item.Name));
                }
                game.isUpdateInfoWindow = true;
            } else {
                game.AddLog(StringResource.GetString("GameItemRiseUpNotEquip"));
            }
        }

        /// <summary>
        /// 装備アイテムのリバイジョンダウン
        /// </summary>
        public static void FallDownRevision(Item item) {
            if(item != null) {
                // サビ！
                if(item.revision == 0) {
                    game.AddLog(string.Format(StringResource.GetString("GameItemFallDownBreak"),item.Name));
                    game.player.items.Remove(item);
                    game.effects.Add(Effect.CreateEffectMessage(game.player.dispCenterPosition,item.kindInfo.idName + "被破坏！",
                        new UnityEngine.Color(1.0f,128 / 255.0f,0.0f)));
                    game.infoEquipFrame = 300;
                } else if(item.revision > 0) {
                    // A positive revision drops by one, with the same before-and-after name
                    // formatting as RiseUpRevision.
                    string line1 = string.Format(StringResource.GetString("GameItemFallDown"),item.Name);
                    item.revision--;
                    string line2 = string.Format(" " + StringResource.GetString("GameItemFallDown2"),item.Name);
                    game.AddLog(line2);
                    game.AddLog(line1);
                } else {
                    // A negative revision is increased by one, e.g. -3 becomes -2; this line2 has
                    // no leading space.
                    string line1 = string.Format(StringResource.GetString("GameItemFallDown"),item.Name);
                    item.revision++;
                    string line2 = string.Format(StringResource.GetString("GameItemFallDown2"),item.Name);
                    game.AddLog(line2);
                    game.AddLog(line1);
                }
                game.isUpdateInfoWindow = true;
            } else {
                game.AddLog(StringResource.GetString("GameItemRiseUpNotEquip"));
            }
        }

        /// <summary>
        /// リバイジョン数を計算する（店用
        /// </summary>
        public static int CreateRevision(System.Random random) {
            // Next(6) gives 0 to 5: a 1 in 6 chance of +1 to +3, a 1 in 6 chance of -1 to -3, and
            // otherwise 0.
            switch(random.Next(6)) {
            case 0:
                return random.Next(1,4);
            case 1:
                return -random.Next(1,4);
            default:
                return 0;
            }
        }
    }
}
