/*
 * Tracks achievement progress as counters saved in the player's "extra" data. Each static GoalDef
 * registers itself in the singleton's dictionary when constructed and loads its saved value. Add
 * raises a counter; on the call that first reaches the threshold, it records the unlock, saves and
 * reports to OpenFeint. A failed Game Center report sets a GCARefresh flag. ReReportOFGC reloads
 * every goal, sends the unlocked ones again, and may clear that flag.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

///
/// Goals Manager
///
/// Implements a monitoring and reporting system to report to OpenFeint
///     Also implements a bubbling system of 'what goal did I just unlock' for the Current status
/// 
/// One goes
/// 1. Create a GoalDef object within the system (statics below)
/// 2. Implement a Add somewhere
/// 3. OHAI! all done!
///
public class GoalsManager
{  
   /// <summary>
   /// GlobalSettings key holding a comma-separated list of newly unlocked goal ids.
   /// </summary>
   public const string GLOBAL_SETTING_NEW_UNLOCK_KEY = "NewGoalUnlocks";

   /// Gets the singleton instance of the manager
   static private GoalsManager m_inst;

   //> Data
   //> ----------------------------------------------------------------------------------------
   public Dictionary<string,GoalDef> ms_goalsData = new Dictionary<string,GoalDef>();

   //> Public API
   //> ----------------------------------------------------------------------------------------
   public static GoalDef MeatGrinder = new GoalDef("MeatGrinder", 1324182, 5000);
   /// <summary>
   /// The arguments are the goal id, the achievement id reported online, and the counter value at
   /// which the goal unlocks. For example, ClearTheBronx unlocks on its first Add(1).
   /// </summary>
   public static GoalDef ClearTheBronx = new GoalDef("ClearTheBronx", 1323632, 1);
   public static GoalDef GetToDaChoppa = new GoalDef("GetToDaChoppa", 1324132, 1);
   public static GoalDef ZeroToHero = new GoalDef("ZeroToHero", 1324092, 100);
   public static GoalDef MedalOfHonor = new GoalDef("MedalOfHonor", 1324072, 1);
   public static GoalDef FirstBlood = new GoalDef("FirstBlood", 1324252, 1 );
   public static GoalDef Infection = new GoalDef("Infection", 1324272, 10 );
   public static GoalDef Socialite = new GoalDef("Socialite", 1324262, 5 );

   /// <summary>
   /// Ids starting with "_" are still reported online but never added to the NewGoalUnlocks list.
   /// </summary>
   public static GoalDef ClearBrooklyn = new GoalDef("_ClearBrooklyn", 1323812, 1 );
   public static GoalDef ClearQueens = new GoalDef("_ClearQueens", 1324082, 1 );

   public static GoalDef Ohana = new GoalDef("_Ohana", 1324102, 1000);
   public static GoalDef DecentSamaritan = new GoalDef("_DecentSamaritan", 1324112, 25);
   public static GoalDef CommonCents = new GoalDef("_CommonCents", 1324122, 1);
   public static GoalDef Gravedigger = new GoalDef("_Gravedigger", 1324142, 1);
   public static GoalDef GrimReaper = new GoalDef("_GrimReaper", 1324152, 1);
   public static GoalDef CemeteryMan = new GoalDef("_CemeteryMan", 1324162, 1);
   public static GoalDef TombRaider = new GoalDef("_TombRaider", 1324172, 1);

   public static GoalDef Kinemortophobia = new GoalDef("_Kinemortophobia", 1324192, 1000);
   public static GoalDef DogDays = new GoalDef("_DogDays", 1324202, 100);
   
   public static GoalDef Monroeville = new GoalDef("_Monroeville", 1324212, 1);
   public static GoalDef Irrelephant = new GoalDef("_Irrelephant", 1324222, 1);
   public static GoalDef ManhattanProject = new GoalDef("_ManhattanProject", 1324232, 100);
   public static GoalDef UnlockedLoaded = new GoalDef("_UnlockedLoaded", 1327242, 10);
   public static GoalDef Headshot = new GoalDef("_Headshot", 1327262, 1);
   public static GoalDef WillSurvive = new GoalDef("_WillSurvive", 1327282, 1);

   /// <summary>
   /// The first access happens inside the static GoalDef initialisers, because each GoalDef
   /// constructor registers through Instance.
   /// </summary>
   static public GoalsManager Instance {
      get { 
         if (m_inst == null)
         {
            m_inst = new GoalsManager();
            m_inst.Init();
         }
         return m_inst;
      }
   }

   protected void Init()
   {
      GameCenterManager.reportAchievementFailed += GCAchievementFailed;
   }

   void GCAchievementFailed( string err )
   {
      Debug.LogWarning("Failed to set gc achievements: " + err);
      // Sets GCARefresh to 1 so that ReReportOFGC has a marker that a report failed.
      PlayerUser.Instance.PlayerData["extra"]["GCARefresh"].SetValue(1);
   }

   public void SaveData()
   {
      // Only goals changed since their last save and holding a positive value are written.
      foreach( var data in ms_goalsData )
         data.Value.SaveValue();
   }

   public void LoadData()
   {
      // Overwrites the in-memory counters with saved values, dropping any Adds not yet saved.
      foreach( var data in ms_goalsData )
         data.Value.RefreshValue();
   }

   /// Generate an informational pair (title and description) for the given goal name
   public void GetInfoStringsForGoal( string goalName, out string label, out string desc )
   {
      // An unknown name yields error text instead of throwing.
      if (ms_goalsData.ContainsKey(goalName))
      {
         label = (string)ms_goalsData[goalName].m_label;
         desc = (string)ms_goalsData[goalName].m_desc;
      }
      else
      {
         label = "ERROR: Goal "+goalName;
         desc = "ERROR: Cannot find desc info for this goal";
      }
   }
   
   // Call this to re-register the game center goals
   public void ReReportOFGC()
   {
       LoadData();
       bool bOk = true;
       // The loop body is the single if, so every goal is tried even after one returns false.
       foreach( var data in ms_goalsData )
       if (!data.Value.OFGCUnlock()) bOk = false;
       
       // OFGCUnlock returns true for goals with no positive id or still below threshold, and false
       // for unlocked goals. The flag is therefore cleared only when no reportable goal is
       // unlocked.
       if(bOk)
       {
           // only clear once all the goals have registered ok
            PlayerUser.Instance.PlayerData["extra"]["GCARefresh"].SetValue(0);
       }
   }

   public class GoalDef : UnityEngine.Object
   {
      string m_id;
      int m_triggeredVal;
      int m_currentVal;
      int m_ofgcID;
      public bool bDirty;
      public LocalizedString m_label = new LocalizedString();
      public LocalizedString m_desc = new LocalizedString();

      public GoalDef( string id, int ofgcid, int triggeredAt )
      {
         m_id = id;
         m_triggeredVal = triggeredAt;
         m_ofgcID = ofgcid;
         // The saved counter is loaded before registration. A second GoalDef with the same id
         // makes Dictionary.Add throw.
         RefreshValue();
         GoalsManager.Instance.ms_goalsData.Add(id, this);
      }

      public virtual string KeyString
      {
         // For example, "MeatGrinder" is stored under "golMeatGrinder".
         get { return "gol" + m_id; }
      }

      public bool IsUnlocked
      {
         get { return m_currentVal >= m_triggeredVal; }
      }

      public void RefreshValue()
      {
         m_currentVal = PlayerUser.Instance.PlayerData["extra"][KeyString].AsInt();
      }

      public void SaveValue()
      {
         // Zero counters are never written, so this path cannot save a value back to 0.
         if (m_currentVal > 0 && bDirty)
         {
            bDirty = false;
            PlayerUser.Instance.PlayerData["extra"][KeyString].SetValue(m_currentVal);
         }
      }

      public void Add( int amount )
      {
         int prevVal = m_currentVal;
         m_currentVal += amount;
         bDirty = true;
         // The unlock fires only on the crossing call. With threshold 5 and value 4, Add(3)
         // unlocks; a later Add(1) does not. Only then is the value saved immediately; otherwise
         // it waits for SaveData.
         if (prevVal < m_triggeredVal && m_currentVal >= m_triggeredVal)
         {
            GotUnlocked();
            SaveValue();
         }
      }

      protected void GotUnlocked()
      {
         Debug.Log("*** GOAL UNLOCKED! " + m_id);
         if (m_id.Length > 0 && !m_id.StartsWith("_"))
         {
            string unlocks = GlobalSettings.Instance.GetValue(GoalsManager.GLOBAL_SETTING_NEW_UNLOCK_KEY);
            // Appends with a comma: an empty setting becomes "FirstBlood", then
            // "FirstBlood,Socialite".
            if (unlocks.Length > 0)
               unlocks += ",";
            unlocks += m_id;
            GlobalSettings.Instance.SetValue(GoalsManager.GLOBAL_SETTING_NEW_UNLOCK_KEY, unlocks);
         }
         OFGCUnlock();
      }

      public bool OFGCUnlock()
      {
         // Goals without a positive achievement id count as already reported.
         if (m_ofgcID <= 0)
            return true;

         if (m_currentVal >= m_triggeredVal)
         {
            // If OpenFeint is not started nothing is sent, but false is still returned.
            if (AutoCreatedSingleton<JALVANEXOpenFeint>.Instance.IsStarted())
            {
               AutoCreatedSingleton<JALVANEXOpenFeint>.Instance.UnlockAchievement(m_ofgcID);
            }
            return false;
         }
         return true;
      }

      public int GetValue()
      {
         return m_currentVal;
      }

      public override string ToString()
      {
         return m_id;
      }

      public int ToInt()
      {
         int val;
         // TryParse leaves 0 when the id is not numeric, so named ids like these give 0.
         int.TryParse(m_id, out val);
         return val;
      }
   }
}
