/*
 * Holds a player's doctor units, companion units, items and outfits, and decides whether new
 * content may be added. Drops enter through AddDroppedGift, which routes to AddNewUnit, AddItem or
 * AddNewSuit. Each of these first asks canPutInBagMore, which tests owned entries with ContentRule
 * and the limits in ConfigContent. Unit and outfit definitions are looked up by id in
 * ContentManager.instance, so most checks depend on content being loaded. Several methods also
 * reach UserData.Instance for saving, the sort setting, team size and the droppable lists; the
 * unit and outfit methods edit those lists as content is gained.
 */
using System;
using System.Collections.Generic;

using GalriVo;
using GalriVo.DoctorWho;
using GalriVo.DoctorWho.Config;
using GalriVo.Managers;
using GalriVo.Utility;
using Text = GalriVo.Text;

public class BagData
{
    #region Inner classes
    /// <summary>
    /// Orders UnitData for display. Compare stores both units, their content and their level
    /// properties in fields, and the private CompareBy methods read those fields. The helpers
    /// therefore give meaningful results only when reached from Compare. If either unit has no
    /// UnitContent, the pair counts as equal and no further field is read.
    /// </summary>
    public class UnitSortComparer : IComparer<UnitData>
    {
        /// <summary>
        /// Sort key. The constructor takes it from the saved user setting, and it may be changed
        /// afterwards. Values outside the enum fall back to rank order.
        /// </summary>
        public UnitSortType SortBy;
        UnitContent unit_x,unit_y;
        UnitContent.UnitLevel att_x,att_y;
        UnitData x,y;
        public int Compare(UnitData u_x,UnitData u_y)
        {
            x = u_x;
            y = u_y;
            unit_x = ContentManager.instance.findContent(x.id,ContentType.Unit) as UnitContent;
            unit_y = ContentManager.instance.findContent(y.id,ContentType.Unit) as UnitContent;
            int result = 0;
            if(unit_x == null) return result;
            if(unit_y == null) return result;
            // Level properties for each unit's current level; only the ATK, HP and heal
            // comparisons use them.
            att_x = unit_x.getLevelProperty(x.level);
            att_y = unit_y.getLevelProperty(y.level);
            switch(SortBy)
            {
                case UnitSortType.RANK:
                    result = CompareByRank();
                    break;
                case UnitSortType.ATK:
                    result = CompareByATK();
                    break;
                case UnitSortType.HP:
                    result = CompareByHP();
                    break;
                case UnitSortType.HEAL:
                    result = CompareByHeal();
                    break;
                case UnitSortType.COLOR:
                    result = CompareByColor();
                    break;
                case UnitSortType.NAME:
                    result = CompareByName();
                    break;
                default:
                    result = CompareByRank();
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reads UserData.Instance.data.SortType, so user data must be loaded before a comparer is
        /// created.
        /// </summary>
        public UnitSortComparer()
        {
            SortBy = UserData.Instance.data.SortType;
        }

        /// <summary>
        /// Higher rank sorts first. On equal rank the higher effective level (level plus the
        /// content's add_dr_level) wins, and only then the lower id. Example: with equal ranks, x
        /// at level 10 with add_dr_level 5 gives 15 against y at 12 with 0, so x comes first.
        /// </summary>
        int CompareByRank()
        {
            if(unit_x.rank > unit_y.rank) return -1;
            if(unit_x.rank < unit_y.rank) return 1;
            if(x.level+unit_x.add_dr_level > y.level+unit_y.add_dr_level)
                return -1;
            if(x.level+unit_x.add_dr_level < y.level+unit_y.add_dr_level)
                return 1;
            return CheckUnitID(x.id, y.id);
        }

        /// <summary>
        /// Stat value is the level's max_atk plus the bonus UnitAttributeFactor gives for the
        /// allocated points. The largest value comes first, and ties fall to ascending id.
        /// </summary>
        int CompareByATK()
        {
            float att_x_val = att_x.max_atk + UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.ATK,x.add_atk);
            float att_y_val = att_y.max_atk + UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.ATK,y.add_atk);
            if(att_x_val > att_y_val) return -1;
            if(att_x_val < att_y_val) return 1;
            return CheckUnitID(x.id, y.id);
        }

        /// <summary>
        /// Same scheme as ATK, using the level's hp and the points allocated to HP.
        /// </summary>
        int CompareByHP()
        {
            float att_x_val = att_x.hp + UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HP,x.add_hp);
            float att_y_val = att_y.hp + UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HP,y.add_hp);
            if(att_x_val > att_y_val) return -1;
            if(att_x_val < att_y_val) return 1;
            return CheckUnitID(x.id, y.id);
        }

        /// <summary>
        /// Same scheme as ATK, using the level's heal and the points allocated to heal.
        /// </summary>
        int CompareByHeal()
        {
            float att_x_val = att_x.heal + UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HEAL,x.add_heal);
            float att_y_val = att_y.heal + UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HEAL,y.add_heal);
            if(att_x_val > att_y_val) return -1;
            if(att_x_val < att_y_val) return 1;
            return CheckUnitID(x.id, y.id);
        }

        /// <summary>
        /// Unlike the stat orders, this one is ascending: the smaller first unit_attribute value
        /// comes first.
        /// </summary>
        int CompareByColor()
        {
            int res_x = unit_x.unit_attribute[0];
            int res_y = unit_y.unit_attribute[0];
            if(res_x > res_y) return 1;
            if(res_x < res_y) return -1;
            return CheckUnitID(x.id, y.id);
        }

        int CompareByName()
        {
            // Case-insensitive and ascending. The result is reduced to -1, 0 or 1 before the id
            // fallback.
            int res = String.Compare(unit_x.name,unit_y.name,true);
            if(res > 0) return 1;
            if(res < 0) return -1;
            return CheckUnitID(x.id, y.id);
        }

        /// <summary>
        /// Final tie-break on ascending id, so two units compare equal only when their ids match.
        /// </summary>
        int CheckUnitID(uint x,uint y)
        {
            if (x > y) return 1;
            if (x < y) return -1;
            return 0;
        }
    }

    public enum UnitSortType
    {
        RANK,
        ATK,
        HP,
        HEAL,
        COLOR,
        NAME,
    }

    /// <summary>
    /// AddNewSuit casts UnitContent.unit_type directly to this enum, so these numbers must match
    /// the content's unit type values.
    /// </summary>
    public enum UnitType
    {
        DOCTOR = 1,
        COMPANION = 2,
    }

    /// <summary>
    /// Passed to ConsumeCrystal, where the member name, not its number, is written to the analytics
    /// and crystal logs.
    /// </summary>
    public enum UseCrystalType
    {
        CONTINUE = 1,
        UPGRADE = 2,
        RESETPOINT = 3,
        ROLLCHARACTER = 4,
        ROLLSET = 5,
        PERKGROUP = 6,
        LEVELMAX = 7
    }
    #endregion

    //Default start up
    public static readonly int StorageSlotDefaultSize = 100;
    public static readonly uint DefaultDoctorID = 15;
    public static readonly uint DefaultCompanionID = 29;

    /// <summary>
    /// Units granted by AddDefaultUnits, in this order. default_unit returns this same array, so
    /// callers can change its elements.
    /// </summary>
    private readonly uint[] have_unit = new uint[] {DefaultDoctorID,DefaultCompanionID};

    public List<UnitData> DoctorUnit = new List<UnitData>();
    public List<UnitData> CompanionUnit = new List<UnitData>();
    /// <summary>
    /// Units built by GenerateRestraintUnit. Unlike the other lists, this one has no field
    /// initializer and gets its list only in the constructor.
    /// </summary>
    public List<UnitData> RestraintUnit;

    public List<ItemData> ItemList = new List<ItemData>();
    public List<UserSuitData> UserSuitList = new List<UserSuitData>();
    public int StorageSlot = StorageSlotDefaultSize;

    /// <summary>
    /// Incremented once for each crystal that AddDroppedGift receives.
    /// </summary>
    public int monster_drop_gift_crystal_count;
    public bool new_tardis_thedoctor_tab;
    public bool new_tardis_companion_tab;

    public uint[] default_unit
    {
        get { return have_unit; }
    }

    public BagData()
    {
        DoctorUnit = new List<UnitData>();
        CompanionUnit = new List<UnitData>();
        ItemList = new List<ItemData>();
        UserSuitList = new List<UserSuitData>();
        RestraintUnit = new List<UnitData>();
    }

    /// <summary>
    /// Goes through AddNewUnit with no notification and newUnit set. The usual capacity and
    /// same-unit checks can therefore still refuse a default unit.
    /// </summary>
    public void AddDefaultUnits()
    {
        int length = default_unit.Length;

        for(int i = 0; i < length; i++)
        {
            AddNewUnit(default_unit[i],false,true);
        }
    }

    /// <summary>
    /// Moves units that ended up in the wrong list, merging them by id into the other list. The
    /// doctor list is cleaned first. IsDoctor returns false when content is missing, so such units
    /// end up in CompanionUnit, and the second pass leaves them there. Nothing happens if either
    /// list is null.
    /// </summary>
    public void FixupDoctorCompanionLists()
    {
        if(this.DoctorUnit != null && this.CompanionUnit != null)
        {
            // search in Doctor and move to Companion
            List<UnitData> issues = DoctorUnit.FindAll(doctor => !IsDoctor(doctor));

            if(issues.Count > 0)
            {
                MergeUnitData(issues, CompanionUnit);
                DoctorUnit.RemoveAll(doctor => !IsDoctor(doctor));
            }

            // search in Companion and move to Doctor
            issues = CompanionUnit.FindAll(companion => IsDoctor(companion));
            if(issues.Count > 0)
            {
                MergeUnitData(issues, DoctorUnit);
                CompanionUnit.RemoveAll(companion => IsDoctor(companion));
            }
        }
    }

    /// <summary>
    /// Appends each source unit to destList unless a unit with the same id is already there. In
    /// that case UnitData.Merge folds it into the first such entry. Units appended earlier in the
    /// same call are matched as well, so duplicate ids within sourceList collapse into one entry.
    /// </summary>
    void MergeUnitData(List<UnitData> sourceList, List<UnitData> destList)
    {
        if(sourceList == null && destList == null)
        {
            return;
        }

        for(int i = 0; i < sourceList.Count; i++)
        {
            UnitData unit = sourceList[i];
            bool isMerged = false;

            for(int j = 0; j < destList.Count && !isMerged; j++)
            {
                if(destList[j].id == unit.id)
                {
                    destList[j].Merge(unit);
                    isMerged = true;
                }
            }

            if(!isMerged)
            {
                destList.Add(unit);
            }
        }        
    }

    /// <summary>
    /// Decides by the content's unit_type. Unknown ids log a warning and count as non-doctors,
    /// which sends them to the companion list.
    /// </summary>
    private bool IsDoctor(UnitData unit)
    {
        UnitContent unitContent = ContentManager.instance.findContent(unit.id, ContentType.Unit) as UnitContent;
        if(unitContent != null)
        {
            return (int)UnitContent.UnitType.DOCTOR == unitContent.unit_type;
        }
        
        DebugUtils.LogWarning("IsDoctor FAILED TEST -- UnitContent was not found for ID:" + unit.id);
        return false;
    }

    /// <summary>
    /// Recomputes the attribute points each companion should hold and compares them with what it
    /// owns: unspent, bonus, and those allocated to HP, heal and ATK. Each full ten effective
    /// levels give nine points, each level past the first within a partial ten gives one, and the
    /// charged bonus is added. Example: effective level 25 gives 2*9 + (5-1) = 22, plus 3 charged
    /// points makes 25. Owning 20 adds 5 unspent points; owning 30 triggers a rebuild. User data is
    /// saved once at the end if anything changed.
    /// </summary>
    public void CheckHaveExtraAttributePoint()
    {
        bool needSave = false;

        foreach(UnitData unitData in CompanionUnit)
        {
            UnitContent unitContent = ContentManager.instance.findContent(unitData.id, ContentType.Unit) as UnitContent;
            if(unitContent != null)
            {
                int ownPoints = unitData.get_bonus_point + unitData.get_point + unitData.add_hp + unitData.add_heal + unitData.add_atk;
                int dr_level = unitContent.add_dr_level + unitData.level;
                int chargePoints = unitData.get_total_bonus_points;
                // Integer division keeps only full decades, e.g. 25 / 10 * 9 = 18.
                int gainedPoints = ((dr_level) / 10 * 9);

                // Levels ending in 0 or 1 add nothing here, so 30 gives 27 and 21 gives 18.
                if((dr_level) % 10 - 1 > 0)
                    gainedPoints += (dr_level) % 10 - 1;

                gainedPoints += chargePoints;

                if(gainedPoints > ownPoints)
                {
                    // Only the unspent pool grows; existing allocations are kept.
                    unitData.get_point += gainedPoints - ownPoints;
                    unitData.last_attribute_modified = DateTime.UtcNow;
                    needSave = true;
                }

                //prevent duplicate bonus point
                if(gainedPoints < ownPoints)
                {
                    // Rebuilds the points so that the total equals gainedPoints. The charged bonus
                    // is restored, and every allocation is refunded as unspent points.
                    unitData.get_bonus_point = chargePoints;
                    unitData.get_point = gainedPoints - chargePoints;
                    unitData.add_hp = 0;
                    unitData.add_atk = 0;
                    unitData.add_heal = 0;
                    unitData.last_attribute_modified = DateTime.UtcNow;
                    needSave = true;
                }
            }
        }

        if(needSave)
        {
            UserData.Instance.Save(true);
        }
    }

    /// <summary>
    /// Resets any companion whose level lies outside its content's init_level..max_level range back
    /// to init_level and returns whether any was changed. Saving is left to the caller. Companions
    /// without content are skipped.
    /// </summary>
    public bool FixCompanionRankLevels()
    {
        bool resaveUserdata = false;
        
        for(int i = 0; i < CompanionUnit.Count; i++)
        {
            var unit = CompanionUnit[i];
            UnitContent unitContent = ContentManager.instance.findContent(unit.id, ContentType.Unit) as UnitContent;
            if(unitContent != null)
            {
                if(unit.level < unitContent.init_level || unit.level > unitContent.max_level)
                {
                    string desc = string.Format("[CheckLevelByRank] Fixing ID [{0}] with level [{1}] with init_level [{2}], max_level [{3}]", unit.id, unit.level, unitContent.init_level, unitContent.max_level);
                    DebugUtils.LogWarning(desc);
                    unit.level = unitContent.init_level;
                    resaveUserdata = true;
                }
            }
        }

        return resaveUserdata;
    }

    /// <summary>
    /// Routes a drop by its type codes. With mainType 21, subtypes 1 and 2 add a unit and differ
    /// only in their analytics label, and subtype 3 adds one item through the limit check. Any
    /// other subtype acts only for id 45, the item ConsumeCrystal spends. mainType 25 adds an
    /// outfit without notification, and other main types are logged as errors.
    /// </summary>
    public void AddDroppedGift(uint mainType, uint subType, uint id)
    {
        if (mainType == 21) // Unit, DOCTOR
        {
            if(subType == 1 || subType == 2) // UNIT_DR
            {
                // Logging happens only when AddNewUnit reports the unit was added or merged.
                if (this.AddNewUnit(id, false,true))
                {
                    LogData.LogCharacterGot(id, "Drop");
                    if(subType == 1)
                    {
                        FlurryBindings.LogEventParams("Drops", id + ",DoctorDrop");
                    }
                    else{
                       FlurryBindings.LogEventParams("Drops", id + ",CompanionDrop");
                    }
                }
            }
            else if (subType == 3) // UNIT_ITEM
            {
                this.AddItem(id, 1);
            }
            else
            {
                if(id == 45)
                {
                    // Added with the limit check off, through the stored user bag rather than this
                    // instance, then counted and logged as a crystal gain of 1.
                    UserData.Instance.data.bag_data.AddItem(45, 1, false);
                    UserData.Instance.data.bag_data.monster_drop_gift_crystal_count++;
                    LogData.CrystalLogData cLogData = new LogData.CrystalLogData();
                    cLogData.Type = "DROP";
                    cLogData.Price = 1;
                    LogData.LogCrystal(cLogData);
                }
            }
        }
        else if (mainType == 25) // Outfit
        {
            if (this.AddNewSuit(id, false, false))
            {
                LogData.LogSuitGot(id, "Drop");
            }
        }
        else
        {
            DebugUtils.LogError("Unknown gift type: " + mainType + ", id: " + id);
        }
    }

    /// <summary>
    /// Item merging function
    /// Add item to unit 
    /// </summary>
    /// <param name="id">unit id</param>
    public bool UpgradeUnit(uint id, bool postNotification)
    {
        // Returns false without changes when the id has no unit info.
        InGameContentInfo item = ContentManager.instance.getUnitInfo(id);

        if (item == null)
        {
            return false;
        }

        // A unit with group 0 forms its own group, keyed by its id.
        uint groupID = item.group == 0 ? item.id : item.group;

        // Create the unit & check against current unit
        UnitData unitData = new UnitData();

        if (unitData == null)
        {
            return false;
        }

        unitData.id = id;
        unitData.level = item.initLevel;
        unitData.exp = 0;
        unitData.WearSuit = item.defaultSuit;

        // Each list loses at most its first same-group unit whose level is below the new unit's
        // initLevel, and both lists are searched even after a doctor match. Each Remove inside a
        // foreach is followed directly by break, so the enumerator is never advanced after the
        // list changes.
        bool isUnitFound = false;

        // Find units
        foreach (var unit in DoctorUnit)
        {
            InGameContentInfo itemInBag = ContentManager.instance.getContentInfo(unit.id, (uint)ContentManager.ContentType.Unit);
            uint foundGroupID = itemInBag.group == 0 ? itemInBag.id : itemInBag.group;

            if (foundGroupID == groupID)
            {
                if (unitData.level > unit.level)
                {
                    DoctorUnit.Remove(unit);
                    isUnitFound = true;
                    break;
                }
            }
        }

        foreach (var unit in CompanionUnit)
        {
            InGameContentInfo itemInBag = ContentManager.instance.getContentInfo(unit.id, (uint)ContentManager.ContentType.Unit);
            uint foundGroupID = itemInBag.group == 0 ? itemInBag.id : itemInBag.group;

            if (foundGroupID == groupID)
            {
                if (unitData.level > unit.level)
                {
                    // Bonus and allocated points carry over only when the replaced companion had
                    // more total bonus points than the fresh unit, which starts with the UnitData
                    // defaults.
                    if (unitData.get_total_bonus_points < unit.get_total_bonus_points)
                    {
                        unitData.get_total_bonus_points = unit.get_total_bonus_points;
                        unitData.get_bonus_point = unit.get_bonus_point;
                        unitData.get_point = unit.get_point;
                        unitData.add_hp = unit.add_hp;
                        unitData.add_atk = unit.add_atk;
                        unitData.add_heal = unit.add_heal;
                    }

                    // add unit to new list based on the type
                    CompanionUnit.Remove(unit);
                    isUnitFound = true;
                    break;
                }
            }
        }

        // The new unit is added only if an owned unit was replaced; otherwise nothing changes and
        // false is returned. Notifications here go through NotificationManager, while AddNewUnit
        // uses MessageData.
        if (isUnitFound)
        {
            // find unit type
            switch (item.subType)
            {
                case (int)UnitContent.UnitType.DOCTOR:
                    DoctorUnit.Add(unitData);
                    if (postNotification)
                    {
                        NotificationManager.Instance.QueueNotification(string.Format(Text.Localization.GetString("id_common_string_located_unit"), item.name));
                    }
                    // The default doctor never gets the new-unit markers for the team and tardis
                    // screens.
                    if (unitData.id != BagData.DefaultDoctorID)
                    {
                        unitData.new_logo_data.new_team_unit = true;
                        unitData.new_logo_data.new_tardis_unit = true;
                    }

                    return true;
                case (int)UnitContent.UnitType.COMPANION:
                    CompanionUnit.Add(unitData);
                    if (postNotification)
                    {
                        NotificationManager.Instance.QueueNotification(string.Format(Text.Localization.GetString("id_common_string_located_unit"), item.name));
                    }
                    // Likewise, the default companion never gets the new-unit markers.
                    if (unitData.id != BagData.DefaultCompanionID)
                    {
                        unitData.new_logo_data.new_team_unit = true;
                        unitData.new_logo_data.new_tardis_unit = true;
                    }
                    return true;
                default:
                    DebugUtils.Log("BagData : No unit content Upgrade.");
                    return false;
            }
        }

        return false;
    }

    /// <summary>
    /// AddNewUnit clears this just before canPutInBagMore and reads it right after. When it is
    /// true, the id goes to UpgradeUnit instead of being added as a new entry.
    /// </summary>
    public bool canMergeUnit = false;
    /// <summary>
    /// Adds the new unit.
    /// </summary>
    /// <returns><c>true</c>, if new unit was added, <c>false</c> otherwise.</returns>
    /// <param name="id">Identifier.</param>
    /// <param name="postNotification">If set to <c>true</c> post notification.</param>
	public bool AddNewUnit(uint id,bool postNotification,bool newUnit)
    {
        InGameContentInfo item = ContentManager.instance.getUnitInfo(id);

        // The default outfit is granted before the capacity check, so it is added even when the
        // unit itself is refused.
        if(item != null && item.defaultSuit > 0)
        {
            AddNewSuit(item.defaultSuit,true,false);
        }

        canMergeUnit = false;
        // newUnit is forwarded through canPutInBagMore to ContentRule.canGetSameOne for every
        // owned unit.
        if(!canPutInBagMore(id,(uint)ContentManager.ContentType.Unit, newUnit,false))
        {
            return false;
        }

        if(canMergeUnit)
        {
            bool mergeable = UpgradeUnit(id,postNotification);
            // Droppable lists are updated only after a successful merge.
            if(item != null && mergeable)
                RemoveUnitForEnableList(id,item);

            return mergeable;
        }

        // Without content info nothing is added and false is returned. The default outfit step
        // above is skipped in that case too.
        if (item != null)
        {
            UnitData unitData = new UnitData();
            if (unitData != null)
            {
                unitData.id = id;
                unitData.level = item.initLevel;
                unitData.exp = 0;
                unitData.WearSuit = item.defaultSuit;

                // add unit to list based on the type
                switch (item.subType)
                {
                    case (int)UnitContent.UnitType.DOCTOR:
                        DoctorUnit.Add(unitData);
                        if (postNotification)
                        {
                            string message = string.Format(Text.Localization.GetString("id_common_string_located_unit"), item.name);
                            // The message is keyed by the unit id as a string.
                            MessageData.AddMessageData(unitData.id.ToString(), message);
                        }

                        if (unitData.id != BagData.DefaultDoctorID)
                        {
                            unitData.new_logo_data.new_team_unit = true;
                            unitData.new_logo_data.new_tardis_unit = true;
                        }

                        break;
                    case (int)UnitContent.UnitType.COMPANION:
                        CompanionUnit.Add(unitData);
                        if (postNotification)
                        {
                            string message = string.Format(Text.Localization.GetString("id_common_string_located_unit"), item.name);
                            MessageData.AddMessageData(unitData.id.ToString(), message);
                        }

                        if (unitData.id != BagData.DefaultCompanionID)
                        {
                            unitData.new_logo_data.new_team_unit = true;
                            unitData.new_logo_data.new_tardis_unit = true;
                        }
                        break;
                    // Unknown subtypes return false before the droppable lists are touched.
                    default:
                        DebugUtils.Log("BagData : No unit content.");
                        return false;
                }
                
                RemoveUnitForEnableList(id,item);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tokens have the form id##contentType; unit 100, for example, gives "100##" followed by the
    /// numeric Unit type. In every droppable list that still enables this unit, the unit token is
    /// removed. Each of the unit's outfits found in the disable list then moves to the enable list
    /// with its stored value.
    /// </summary>
    void RemoveUnitForEnableList(uint id,InGameContentInfo unitInfo)
    {
        string tokenID1 = id.ToString()+"##"+((uint)ContentManager.ContentType.Unit).ToString();
        foreach(KeyValuePair<string, DroppableLists> kvp in UserData.Instance.droppableList)
        {
            if(kvp.Value.enableList.ContainsKey(tokenID1))
            {
                kvp.Value.enableList.Remove(tokenID1);

                List<uint> suits = unitInfo.suits;
                foreach(uint suit in suits)
                {
                    string tokenID2 = suit.ToString()+"##"+((uint)ContentManager.ContentType.Suit).ToString();
                    if(kvp.Value.disableList.ContainsKey(tokenID2))
                    {
                        kvp.Value.enableList.Add(tokenID2,kvp.Value.disableList[tokenID2]);
                        kvp.Value.disableList.Remove(tokenID2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For the Item type, canPutInBagMore refuses only id 0, so checkItemLimit has no further
    /// effect. An existing entry is topped up; otherwise a new entry is appended. The JSON message
    /// is logged either way, with bag_full set on refusal.
    /// </summary>
    public bool AddItem(uint id, int quantity, bool checkItemLimit = true)
    {
        Dictionary<string, object> mesg = new Dictionary<string, object>();
        mesg["type"] = "add_item";
        mesg["item_id"] = id.ToString();
        mesg["item_count"] = quantity.ToString();

        if(checkItemLimit && !canPutInBagMore(id,(uint)ContentManager.ContentType.Item,false,false))
        {
            mesg["bag_full"] = "true";
            LogData.LogMessage(MiniJsonExtensions.toJson(mesg));
            return false;
        }
        
        bool isNewItem = true;

        foreach (ItemData item in ItemList)
        {
            if (item.id == id)
            {
                isNewItem = false;
                item.count += quantity;
                DebugUtils.Log("Item Added: " + id + " count: " + item.count);
                break;
            }
        }

        if (isNewItem)
        {
            ItemData item = new ItemData();
            DebugUtils.Log("New item Added: " + id + " count: ");

            item.id = id;
            item.count = quantity;
            ItemList.Add(item);
        }

        LogData.LogMessage(MiniJsonExtensions.toJson(mesg));
        return true;
    }

    /// <summary>
    /// Spends item 45. The analytics and crystal logs are written only on success, and the price is
    /// recorded as the negative quantity.
    /// </summary>
    public bool ConsumeCrystal(uint quantity, UseCrystalType type, string crystalData = "")
    {
        if (ConsumeItem(45, quantity))
        {
            FlurryBindings.LogEventParams("UseCrystal", type.ToString() + ",Type" + ","+quantity + ",Cost");
            LogData.CrystalLogData cLogData = new LogData.CrystalLogData();
            cLogData.Type = type.ToString();
            cLogData.Price = -(int)quantity;
            cLogData.Data = crystalData;
            LogData.LogCrystal(cLogData);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses only the first entry with this id. It fails when the item is missing or the count is
    /// short, leaving the count unchanged. An entry reduced to zero stays in ItemList.
    /// </summary>
    public bool ConsumeItem(uint id, uint quantity)
    {
        foreach (ItemData item in ItemList)
        {
            if (item.id == id)
            {
                if (item.count < quantity)
                {
                    return false;
                }
                else
                {
                    item.count -= (int)quantity;
                    DebugUtils.Log("Item Consumed: " + id + " count: " + item.count);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Checks the new outfit against every owned one, then records it; default outfits are not
    /// flagged as new. The first unit listed for the outfit in SuitToUnitLookup supplies the name
    /// for the message. When that unit is owned, the outfit is its own and the outfit is new, the
    /// unit gets new_change_outfit. Finally, the outfit is removed from every droppable enable list
    /// and user data is saved.
    /// </summary>
    public bool AddNewSuit(uint id,bool defaultSuit = false,bool postNotification = false)
    {
        if(!canPutInBagMore(id,(uint)ContentManager.ContentType.Suit,false,false))
        {
            return false;
        }

        InGameContentInfo item = ContentManager.instance.getSuitInfo(id);

        if(item != null) //  castable
        {
            UserSuitData uSuit = new UserSuitData();

            uSuit.id = id;
            if (defaultSuit)
            {
                uSuit.new_suit = false;
            }
            else
            {
                uSuit.new_suit = true;
            }

            UserSuitList.Add(uSuit);

            // Stays 0, with an empty name, when the lookup has no entry. The message key then ends
            // in ##0.
            uint unitID = 0;
            string unitName = String.Empty;
            
            if(UserData.Instance.SuitToUnitLookup != null && UserData.Instance.SuitToUnitLookup.ContainsKey(id))
            {
                unitID = UserData.Instance.SuitToUnitLookup[id][0];
                UnitContent uitem = (UnitContent)ContentManager.instance.findContent(unitID,ContentType.Unit);
                if(uitem != null)
                {
                    unitName = uitem.name;

                    UnitData udata = GetUnitByID((BagData.UnitType)uitem.unit_type,unitID);
                    
                    if(udata != null && uitem.isMySuit(id) && uSuit.new_suit)
                    {
                        udata.new_logo_data.new_change_outfit = true;
                    }
                }
                else
                {
					DebugUtils.LogWarning("Search unitId failed SuitId: " + id + ", UnitId: " + unitID);
                }
            }
            else if (UserData.Instance.SuitToUnitLookup == null)
            {
                DebugUtils.LogError("null == UserData.Instance.SuitToUnitLookup.");
            }
            else if (!UserData.Instance.SuitToUnitLookup.ContainsKey(id))
			{
				DebugUtils.LogWarning("Search SuitToUnitLookup failed Suit Id: " + id);
			}

            if(!defaultSuit)
            {
                FlurryBindings.LogEventParams("Drops", uSuit.id + ",SuitDrop");
                if (postNotification)
                {
                    string message = string.Format(Text.Localization.GetString("id_bagdata_found_new_costume"), unitName);

                    MessageData.AddMessageData(ContentType.Suit.ToString() + "##" + unitID.ToString(), message);
                }
            }

            // Removal is attempted in every list; a missing token is not checked first.
            string tokenID = id.ToString()+"##"+((uint)ContentManager.ContentType.Suit).ToString();
            foreach(KeyValuePair<string, DroppableLists> kvp in UserData.Instance.droppableList)
            {
                kvp.Value.enableList.Remove(tokenID);
            }

            UserData.Instance.Save(false);
			
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns id when it is owned exactly. Otherwise it returns the first owned unit for which
    /// ContentRule.canGetSameOne refuses id, or 0 if there is none; doctors are checked before
    /// companions. Both tests run per unit in order, so an earlier blocking unit is returned before
    /// a later exact match. An id of 0 or an unknown id gives 0.
    /// </summary>
    public uint ContainUnitGroup(uint id)
    {
        if (id == 0)
            return 0;

        InGameContentInfo unitInfo = ContentManager.instance.getContentInfo(id, (uint)ContentManager.ContentType.Unit);

        if(unitInfo == null)
        {
            return 0;
        }

        foreach (UnitData unit in DoctorUnit)
        {
            if(unit.id == id)
                return id;

            InGameContentInfo itemInBag = ContentManager.instance.getContentInfo(unit.id, (uint)ContentManager.ContentType.Unit);
            if(itemInBag == null)
            {
                continue;
            }
            if(!ContentRule.canGetSameOne(itemInBag, unitInfo))
            {
                return unit.id;
            }
        }

        foreach (UnitData unit in CompanionUnit)
        {
            if(unit.id == id)
                return id;

            InGameContentInfo itemInBag = ContentManager.instance.getContentInfo(unit.id, (uint)ContentManager.ContentType.Unit);
            if(itemInBag == null)
            {
                continue;
            }
            if(!ContentRule.canGetSameOne(itemInBag, unitInfo))
            {
                return unit.id;
            }
        }

        return 0;
    }

    /// <summary>
    /// Same search limited to the list for type. Any other type gives 0.
    /// </summary>
    public uint ContainUnitGroup(uint id, UnitType type)
    {
        if (id == 0)
            return 0;

        InGameContentInfo unitInfo = ContentManager.instance.getContentInfo(id, (uint)ContentManager.ContentType.Unit);

        if(unitInfo == null)
        {
            return 0;
        }

        switch (type)
        {
            case UnitType.DOCTOR:
                foreach (UnitData unit in DoctorUnit)
                {
                    if(unit.id == id)
                        return id;

                    InGameContentInfo itemInBag = ContentManager.instance.getContentInfo(unit.id, (uint)ContentManager.ContentType.Unit);
                    if(itemInBag == null)
                    {
                        continue;
                    }
                    if(!ContentRule.canGetSameOne(itemInBag, unitInfo))
                    {
                        return unit.id;
                    }
                }
                break;
            case UnitType.COMPANION:
                foreach (UnitData unit in CompanionUnit)
                {
                    if(unit.id == id)
                        return id;

                    InGameContentInfo itemInBag = ContentManager.instance.getContentInfo(unit.id, (uint)ContentManager.ContentType.Unit);
                    if(itemInBag == null)
                    {
                        continue;
                    }
                    if(!ContentRule.canGetSameOne(itemInBag, unitInfo))
                    {
                        return unit.id;
                    }
                }
                break;
            default:
                return 0;
        }

        return 0;
    }

    /// <summary>
    /// Returns null for an unknown type or an id not in the chosen list.
    /// </summary>
    public UnitData GetUnitByID(UnitType type, uint id)
    {
        List<UnitData> unitList = null;

        switch (type)
        {
            case UnitType.COMPANION:
                unitList = CompanionUnit;
                break;
            case UnitType.DOCTOR:
                unitList = DoctorUnit;
                break;
        }

        if (unitList != null)
        {
            foreach (UnitData unit in unitList)
            {
                if (unit.id == id)
                {
                    return unit;
                }
            }
        }

        return null;
    }

    public ItemData GetItemByID(uint id)
    {
        foreach (ItemData item in ItemList)
        {
            if (item.id == id)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Doctors are searched before companions, and the first id match wins.
    /// </summary>
    public UnitData GetUnitByID(uint id)
    {
        foreach (UnitData unit in DoctorUnit)
        {
            if (unit.id == id)
            {
                return unit;
            }
        }

        foreach (UnitData unit in CompanionUnit)
        {
            if (unit.id == id)
            {
                return unit;
            }
        }

        return null;
    }

    /// <summary>
    /// No bound or sign check; a negative quantity shrinks StorageSlot.
    /// </summary>
    public void AddStorageSlot(int quantity)
    {
        StorageSlot += quantity;
    }

    /// <summary>
    /// Id 0 is always refused. For units, id 45 is always allowed, and id 251 depends on free team
    /// slots. Any other unit id must pass canGetSameOne against every owned doctor and companion
    /// and then the fragment limit. Outfits must pass against every owned outfit. Any other type
    /// with a non-zero id is accepted.
    /// </summary>
    public bool canPutInBagMore(uint id, uint type, bool newUnit = false, bool levelUnit = false)
    {
        if(0 != id)
        {
            if(type == (uint)ContentManager.ContentType.Unit)
            {
                if(45 == id) // gift crystal
                    return true;

                if(id == 251)
                {
                    return canGetMoreTeamSlot(1);
                }

                foreach (UnitData unit in DoctorUnit)
                {
                    if(!ContentRule.canGetSameOne(unit.id, (uint)ContentManager.ContentType.Unit, id, type, newUnit, levelUnit))
                    {
                        return false;
                    }
                }

                foreach (UnitData unit in CompanionUnit)
                {
                    if(!ContentRule.canGetSameOne(unit.id, (uint)ContentManager.ContentType.Unit, id, type, newUnit, levelUnit))
                    {
                        return false;
                    }
                }

                // Checks the ItemList entry whose id equals the unit id.
                if(!canGetMoreTimefragment(id,1))
                {
                    return false;
                }
            }
            else if(type == (uint)ContentManager.ContentType.Suit)
            {
                foreach (UserSuitData suit in UserSuitList)
                {
                    if(!ContentRule.canGetSameOne(suit.id, (uint)ContentManager.ContentType.Suit, id, type, false, false))
                    {
                        return false;
                    }
                }
            }
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The current count plus count must not exceed the config's time_fragment_limit; a limit of 0
    /// or missing config means no limit. Example: limit 5 with 5 owned and count 1 gives 6, so the
    /// item is refused.
    /// </summary>
    public bool canGetMoreTimefragment(uint id, int count)
    {
        int totalCount = count;

        ItemData item = GetItemByID(id);
        if(item != null)
        {
            totalCount += item.count;
        }
                
        int limitCount = 0;
        ConfigContent configContent = (ConfigContent)ContentManager.instance.findContent(ContentType.Config);
        if(configContent != null)
        {
            limitCount = configContent.time_fragment_limit;
        }
        
        if(limitCount > 0 && totalCount > limitCount)
        {
            return false;
        }
                
        return true;
    }

    /// <summary>
    /// Missing config refuses. Example: 4 team units, limit 5 and count 1 give 5 &lt;= 5, so the
    /// slot is allowed.
    /// </summary>
    public bool canGetMoreTeamSlot(int count)
    {
        ConfigContent config = ((ConfigContent)ContentManager.instance.findContent(ContentType.Config));
        if(config != null)
        {
            int totalCount = UserData.Instance.data.team_data.TeamUnit.Count;
            if(totalCount + count <= getTeamSlotLimit())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Without config, the current team size is returned as the limit.
    /// </summary>
    public int getTeamSlotLimit()
    {        
        ConfigContent config = ((ConfigContent)ContentManager.instance.findContent(ContentType.Config));
        if(config != null)
        {
            return config.team_slot_limit;
        }
        else
        {
            // prevent downgrade
            return UserData.Instance.data.team_data.TeamUnit.Count;
        }
    }

    /// <summary>
    /// True when any owned unit lists id as its default outfit or one of its outfits. Units without
    /// info are skipped.
    /// </summary>
    public bool canGetSuit(uint id)
    {
        foreach (UnitData unit in DoctorUnit)
        {
            InGameContentInfo item = ContentManager.instance.getUnitInfo(unit.id);
            if(item != null)
            {
                if(item.defaultSuit == id)
                {
                    return true;
                }

                foreach(uint suit in item.suits)
                {
                    if(suit == id)
                    {
                        return true;
                    }
                }
            }
        }

        foreach (UnitData unit in CompanionUnit)
        {
            InGameContentInfo item = ContentManager.instance.getUnitInfo(unit.id);
            if(item != null)
            {
                if(item.defaultSuit == id)
                {
                    return true;
                }

                foreach(uint suit in item.suits)
                {
                    if(suit == id)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// calculates the number of stars by adding together the unit ranks
    /// </summary>
    /// <returns>The star number.</returns>
    public int CalculateStarNumber()
    {
        int totalStars = 0;

        // Each owned unit adds its content rank, duplicates included; units without content add
        // nothing.
        foreach (UnitData unit in DoctorUnit)
        {
            var unitBaseData = (ContentManager.instance.findContent(unit.id, ContentType.Unit) as UnitContent);
            if (unitBaseData != null)
            {
                totalStars += unitBaseData.rank;
            }
        }

        foreach (UnitData unit in CompanionUnit)
        {
            var unitBaseData = (ContentManager.instance.findContent(unit.id, ContentType.Unit) as UnitContent);
            if (unitBaseData != null)
            {
                totalStars += unitBaseData.rank;
            }
        }

        return totalStars;
    }

    #region restraint unit
    /// <summary>
    /// Rebuilds the stored user bag's RestraintUnit rather than this instance's, taking the given
    /// ids in order and stopping at TeamData.default_team.Length units. Ids without info or default
    /// outfit are skipped. Each remaining id gets a fresh unit at initLevel with zeroed points,
    /// wearing its default outfit. Duplicate ids give duplicate units.
    /// </summary>
    public void GenerateRestraintUnit(List<uint> teamIDList)
    {
        UserData.Instance.data.bag_data.RestraintUnit.Clear();
        var restraintUnit = UserData.Instance.data.bag_data.RestraintUnit;
        foreach (var teamID in teamIDList)
        {
            if (restraintUnit.Count >= TeamData.default_team.Length)
            {
                break;
            }

            InGameContentInfo contentInfo = ContentManager.instance.getUnitInfo(teamID);
            if ((contentInfo == null) || contentInfo.defaultSuit == 0)
                continue;

            UnitData unitData = new UnitData();
            unitData.id = teamID;
            unitData.level = contentInfo.initLevel;
            unitData.exp = 0;
            unitData.add_hp = 0;
            unitData.add_heal = 0;
            unitData.add_atk = 0;
            unitData.get_point = 0;
            unitData.get_total_bonus_points = 0;
            unitData.get_bonus_point = 0;
            unitData.WearSuit = contentInfo.defaultSuit;
            restraintUnit.Add(unitData);
        }
    }

    public UnitData GetRestraintUnitByID(uint id)
    {
        // Searches the stored user bag's list and returns the first match or null.
        return UserData.Instance.data.bag_data.RestraintUnit.Find(obj => obj.id == id);
    }
    #endregion

    /// <summary>
    /// Get the highest ranked unit that has the same id group
    /// </summary>
    /// <param name="id">The unit ID we want to check.</param>
    /// <returns></returns>
    public uint HighestRankedUnit(uint id)
    {
        // checks...
        if (id == 0)
            return 0;
        
        // Returns 0 for an id of 0 or an id with no unit info.
        InGameContentInfo unitBaseInfo = ContentManager.instance.getContentInfo(id, (uint)ContentManager.ContentType.Unit);

        // check again
        if (unitBaseInfo == null)
        {
            return 0;
        }

        // Group key: the content's group, or its own id when group is 0.
        uint unitIDGroup = unitBaseInfo.group == 0 ? unitBaseInfo.id : unitBaseInfo.group;

        // variables
        InGameContentInfo itemInBag = null;
        InGameContentInfo highestMatch = null;
        // Finds the highest-ranked owned unit in the same group, searching doctors and then
        // companions. Because the comparison is strict, the first unit found keeps its place on
        // equal rank.
        int index = 0;

        // loop all bag
        index = DoctorUnit.Count;
        for (int i = 0; i < index; ++i)
        {
            UnitData unit = DoctorUnit[i];
            itemInBag = ContentManager.instance.getContentInfo(unit.id, (uint)ContentManager.ContentType.Unit);
            if (itemInBag == null)
            {
                continue;
            }

            uint foundGroupID = itemInBag.group == 0 ? itemInBag.id : itemInBag.group;

            if (unitIDGroup != foundGroupID)
            {
                continue;
            }

            if (highestMatch == null)
            {
                // init for the first time
                highestMatch = itemInBag;
                continue;
            }
            
            if (itemInBag.rank > highestMatch.rank)
            {
                highestMatch = itemInBag;
            }
        }

        index = CompanionUnit.Count;
        for (int i = 0; i < index; ++i)
        {
            UnitData unit = CompanionUnit[i];
           itemInBag = ContentManager.instance.getContentInfo(unit.id, (uint)ContentManager.ContentType.Unit);
            if (itemInBag == null)
            {
                continue;
            }

            uint foundGroupID = itemInBag.group == 0 ? itemInBag.id : itemInBag.group;

            if (unitIDGroup != foundGroupID)
            {
                continue;
            }

            if (highestMatch == null)
            {
                // init for the first time
                highestMatch = itemInBag;
                continue;
            }

            if (itemInBag.rank > highestMatch.rank)
            {
                highestMatch = itemInBag;
            }
        }

        // When no owned unit shares the group, the requested id itself is returned.
        return highestMatch == null ? id : highestMatch.id;
    }
}
