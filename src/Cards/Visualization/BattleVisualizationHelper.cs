/*
 * Converts between battlefield cells, card slots and world coordinates, and maps ids and names to
 * prefab resource paths. The field is a trapezoid split into four rows by five horizontal edges,
 * numbered 0 at the top to 4 at the bottom. GetYOfRowEdge and GetWidthOfRowEdge give each edge's y
 * and half-width, and GetUnitPosition and GetFieldPosition build on them. Player 1 occupies
 * negative x, and player 2 positions are mirrored.
 */
using System.Collections.Generic;
using Cards.Model;
using UnityEngine;

namespace Cards.Visualization
{
	public static class BattleVisualizationHelper
	{
		public const float FIELD_COORD_WIDTH_BOTTOM = 6.5f; // рабочие координаты нижней границы поля
		public const float FIELD_COORD_WIDTH_TOP    = 4.6f; // рабочие координаты верхней границы поля
		public const float FIELD_COORD_HEIGHT       = 5.0f; // рабочие координаты ВЫСОТЫ поля

		public const float CARDS_PANEL_YPOS         = -3.8f; // позиция панели с картами
		public const float CARDS_PANEL_WIDTH        = 17.75f; // ширина панели с картами

		public const float CARD_WIDTH               = 2.2f; // ширина карты в координатах юнити


		/// <summary>
		/// GetCardPosition recomputes this from the main camera whenever it is negative.
		/// </summary>
		public static float CameraOrtigraphicSize   = -1.0f;

		public static readonly Dictionary<int, string> HeroResourcesPaths = new Dictionary<int, string>()
		{
			{ 0, "Heroes/OrderKnight/OrderKnightPrefab" },
			{ 1, "Heroes/OrderKnight/OrderKnightPrefab" },
			{ 2, "Heroes/ChaosDemonGirl/ChaosDemonGirlPrefab" },
		};
		
		public static readonly Dictionary<string, string> BaskgroundResourcesPaths = new Dictionary<string, string>()
		{
			{ "Forest", "Background/Forest/ForestPrefab" },
			{ "Arena", "Background/Arena/ArenaPrefab" },
			{ "DwarfFortress", "Background/DwarfFortress/DwarfFortressPrefab" },
			{ "ChaosCastle", "Background/ChaosCastle/ChaosCastlePrefab" },
			{ "North", "Background/North/NorthPrefab" },
		};
		
		public static readonly Dictionary<string, string> OtherResourcesPaths = new Dictionary<string, string>()
		{
			{ "BattlefieldGrid", "Other/BattlefieldGridPrefab" },
			{ "BattlefieldTarget", "Other/BattlefieldTargetPrefab" },
			{ "BattlefieldTargetMelee", "Other/BattlefieldTargetMeleePrefab" },
			{ "BattlefieldTargetRanged", "Other/BattlefieldTargetRangedPrefab" },
			{ "BattlefieldTargetBuilding", "Other/BattlefieldTargetBuildingPrefab" },
			{ "SpellTarget", "Other/SpellTargetPrefab" },
			{ "SpellTargetBigCircle", "Other/SpellTargetBigCirclePrefab" },
			{ "CampaingOpponentHeroInfo", "Other/CampaingOpponentHeroInfo" },
		};

		/// <summary>
		/// Heroes sit 1.25 times the middle edge's width from the centre, at about x = ±6.73.
		/// </summary>
		public static Vector2 GetHeroPosition(bool player1)
		{
			return new Vector2((player1 ? -1 : 1)*GetWidthOfRowEdge(2)*1.25f, 0);
		}

		/// <summary>
		/// Each column is one third of the row's average edge width, and x is offset by 0.6 of a
		/// column. y sits 0.45 above the row's middle, and z is -row plus 4 per layer. For player 1
		/// in row 2, column 0, the widths 5.387 and 5.892 average 5.64, giving x ≈ -1.13, y ≈ -0.26
		/// and z = -2.
		/// </summary>
		public static Vector3 GetUnitPosition(bool player1, FieldPosition position, int layerIndex = 0)
		{		
			if(position.row >= 4 || position.row < 0 || position.column > 3 || position.column < 0) 
				return Vector3.zero;

			return new Vector3((player1 ? -1 : 1) * (position.column + 0.6f)
				* (GetWidthOfRowEdge(position.row) + GetWidthOfRowEdge(position.row + 1))*0.5f
				/ 3f,
				0.45f + (GetYOfRowEdge(position.row) + GetYOfRowEdge(position.row+1))*0.5f, - position.row + layerIndex*4);
		}


		/// <summary>
		/// Unit cards fill the panel from the left and other cards from the right; card 0 gives x =
		/// -8.875 + 1.1 = -7.775 for a unit card and 7.775 otherwise. y is 1.2 minus the camera's
		/// orthographic size.
		/// </summary>
		public static Vector3 GetCardPosition(bool unitCard, int cardNum)
		{		
			if(CameraOrtigraphicSize < 0.0f)
				CameraOrtigraphicSize = -Camera.main.orthographicSize + 1.2f;
				
			return new Vector3((unitCard ? 1 : (-1)) * (- CARDS_PANEL_WIDTH*0.5f + (cardNum + 0.5f) * CARD_WIDTH),
				CameraOrtigraphicSize + 0.0f, - 4);
		}

		/// <summary>
		/// Returns FieldPosition.NullObject for points above edge 0, below edge 4 or beyond the
		/// row's interpolated half-width.
		/// </summary>
		public static FieldPosition GetFieldPosition(Vector2 target, out bool player1Field)
		{
			player1Field = target.x <= 0f;

			// ищем ряд
			int n = 0;
			int column = 0;

			if(target.y > GetYOfRowEdge(0) || target.y < GetYOfRowEdge(4)) return FieldPosition.NullObject;

			// Steps down while the next edge is at or above the point, leaving n as the row whose
			// lower edge lies below it.
			for(; n < 3 && GetYOfRowEdge(n + 1) >= target.y; ++n) {}

			// зная ширины рядов над и под найденным, узнаем ширину линии деления найденного ряда
			float w2 = GetWidthOfRowEdge(n + 1), w1 = GetWidthOfRowEdge(n); 

			// yU and yD are the point's heights above the lower edge and below the upper edge; w
			// linearly blends the two edge widths and divides by three.
			float yU = target.y - GetYOfRowEdge(n + 1), yD = GetYOfRowEdge(n) - target.y; 
			// вычисляем коэффициент - чему равна половина ширины клетки в данном ряду
			float w = ((w2 * yD) + (w1 * yU)) / ((yU + yD) * 3);

			if (Mathf.Abs(target.x) > w*3)
				return FieldPosition.NullObject;

			// w walks across column edges c, 2c, 3c, so with c = 1 and |x| = 1.5 the loop stops at
			// column 1.
			for (; w < Mathf.Abs(target.x); column++)
			{
				w = w*(column + 2)/(column + 1);
			}

			return new FieldPosition(n, column);
		}

		// возвращаем Y координаты линий сетки поля
		public static float GetYOfRowEdge(int row)
		{
 			switch(row) 
            { 
            	case 0: return 2.172072f; 
            	case 4: return -3.127928f; 
            	// Derived edges come to about 1.172 for edge 1 and -1.418 for edge 3.
            	case 1: return (GetWidthOfRowEdge(2) * GetYOfRowEdge(0)) / (FIELD_COORD_WIDTH_TOP + GetWidthOfRowEdge(2)); 
            	case 3: return (GetWidthOfRowEdge(2) * GetYOfRowEdge(4)) / (GetWidthOfRowEdge(2) + FIELD_COORD_WIDTH_BOTTOM); 
            	case 2: return 0; 
            } 
            return 0; 
		}

		// возвращаем ширины линий сетки поля
		public static float GetWidthOfRowEdge(int row)
		{ 
            switch(row) 
            { 
            case 2: return 5.3873873f; 
            case 4: return FIELD_COORD_WIDTH_BOTTOM; 
            case 0: return FIELD_COORD_WIDTH_TOP; 
            // 9.2 and 13.0 are twice the top and bottom widths, making edges 1 and 3 harmonic
            // means of their neighbours: about 4.963 and 5.892.
            case 1: return (GetWidthOfRowEdge(2) * 9.2f) / (FIELD_COORD_WIDTH_TOP + GetWidthOfRowEdge(2)); 
            case 3: return (GetWidthOfRowEdge(2) * 13.0f) / (FIELD_COORD_WIDTH_BOTTOM + GetWidthOfRowEdge(2)); 
            } 
            return 0; 
        } 

        public static int GetUnitAnimationPriority(BattleEventType unitAnimationEvent)
        {
        	switch(unitAnimationEvent)
	        {
	        	case BattleEventType.UnitActivatesAbility:
	        		return 1;
	        	case BattleEventType.UnitDamaged:
	        		return 2;
	        	case BattleEventType.UnitWins:
	        		return 3;
	        	case BattleEventType.UnitDies:
	        		return 4;
	        	default:
	        		return -1;
	        }

        }
	}
}
