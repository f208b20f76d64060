/*
 * Declares the game's enumerations: UI panels, minimap sizes, game modes, item kinds, and bit-flag
 * sets for monster and item traits.
 */
using UnityEngine;

namespace Metrogue
{
	public enum InfoWindow
	{
		Log,
		Equip,
		/// <summary>
		/// Count stays last, so its value equals the number of panels before it, which is 2.
		/// </summary>
		Count,
	}

	public enum MiniMap
	{
		Off,
		Mini,
		Mid,
		Big,
		Count,
	}

	public enum GameMode
	{
		Normal,
		StairsIn,
		StairsOut,
		ExitIn,
		Attack,
		MonsterAction,
		ItemMenu,
		ItemMenuOpen,
		ItemMenuClose,
		Throw,
		Rod,
		MonsterSummon,
		ItemDraw,
		WarpIn,
		WarpOut,
	}

	/// <summary>
	/// Each flag is a separate bit, so one value can hold several flags combined with |.
	/// </summary>
	[System.Flags]
	public enum MonsterFlag
	{
		None			= 0x00,
		Poison			= 0x01,
		Through			= 0x02,
		Confuse			= 0x04,
		Illusion		= 0x08,  

		Paralyze		= 0x10,
		PushAway		= 0x20,
		BreathFire		= 0x40,
		BreathSnow		= 0x80,

		Magic			= 0x0100,
		Drain 			= 0x0200,
		Steal			= 0x0400,

		Fly				= 0x40000000,
	};



	[System.Flags]
	public enum ItemFlag
	{
		None		= 0x00,
		Through		= 0x01,
		CountOne	= 0x02,
		EquipFall	= 0x04,
		OnlyOne		= 0x08,
	};

	public enum ItemKind
	{
		Gold,
		Food,
		Weapon,
		Bow,
		Throw,
		Arrow,
		Armor,
		Shield,
		Ring,
		Rod,
		Potion,
		Scroll,
		Amulet,
		Count,
	}


}
