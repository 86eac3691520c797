/*
 * Keeps a static map from integer group ids to lists of coordinator components, so one message
 * object can be run against every member of a group. Instance methods pass their stored group id
 * to static methods that share one dictionary across all coordinators. Groups are created on first
 * join and never deleted.
 */
using UnityEngine;
using System.Collections.Generic;

// Class defines an AI coordinator that can be easily set up in editor to coordinate AIs in a group
// by toggling groups on and off.
// A group can be any enum, but preferably within a single AICoordinator, a single enum should be used for groups
public class AICoordinator : MonoBehaviour
{
    public enum AIGroupIDs
    {
        /// <summary>
        /// Matches the default of m_group and the value FindGroup returns when an object is in no
        /// group.
        /// </summary>
        NONE = -1,
    }

    // Interface defines a message that can be sent to each AI within a group and defines what each
    // AI will do when receiving that message
    public interface IAIMessage
    {
        /// <summary>
        /// Called once for each live member, with that member as the argument.
        /// </summary>
        void MessageHandler( AICoordinator aic );
    }


    private class AIGroup
    {
        // Constant defines the initial capacity of objects within a single group
        public const int s_initNumObjects = 32;

        /// <summary>
        /// The capacity only presizes the list; a group can hold more members.
        /// </summary>
        public List<AICoordinator> m_objects = new List<AICoordinator>( s_initNumObjects );
    }

    // Private constant defines the initial amount of groups
    private const int s_initNumGroups = 16;

    // Private static variable stores all AICoordinator groups
    private static Dictionary<int, AIGroup> s_groups = new Dictionary<int, AIGroup>();

    // Private variable stores the current group that this object belongs to
    private int m_group = -1;

    // Public method adds the calling object to the specified group
    public void AddToGroup( int i )
    {
        // Joining does not leave an earlier group, and m_group changes only when the object was
        // newly added, so it holds the latest group joined.
        if( AddToGroup( i, this ) )
        {
            m_group = i;
        }
    }

    // Public function removes the calling object from its group
    public void RemoveFromGroup()
    {
        // Uses the stored id, so an object in several groups leaves only the latest one.
        RemoveFromGroup( m_group, this );
    }

    // Public method sends a message to all AIs within this AI object's group
    public void MessageGroup( IAIMessage mess )
    {
        MessageGroup( m_group, mess );
    }

    // Public static method adds an AI object to the given group
    public static bool AddToGroup( int id, AICoordinator aic )
    {
        // If ID group has not been created then create the new group
        if( !s_groups.ContainsKey( id ) )
        {
            s_groups[id] = new AIGroup();
        }

        // Duplicate joins return false, so each object appears at most once per group.
        if( !s_groups[id].m_objects.Contains( aic ) )
        {
            // Add AI object to group
            s_groups[id].m_objects.Add( aic );
            return true;
        }

        return false;
    }

    // Public static method returns the key of the group (ID) that the AIObject "aic" belongs to
    public static int FindGroup( AICoordinator aic )
    {
        foreach( KeyValuePair<int, AIGroup> groupPair in s_groups )
        {
            AIGroup group = groupPair.Value;
            // Dictionary enumeration order decides which id is returned when the object belongs to
            // several groups.
            if( group.m_objects.Contains( aic ) )
            {
                // Group was found so return that group
                return groupPair.Key;
            }
        }

        return (int)AIGroupIDs.NONE;
    }

    // Public static method removes an AI attached to the given group ID
    public static bool RemoveFromGroup( int id, AICoordinator aic )
    {
        // The ContainsKey check keeps an unknown id from throwing; Remove returns false if the
        // object was not a member.
        if( s_groups.ContainsKey( id ) && s_groups[id].m_objects.Remove( aic ) )
        {
            return true;
        }

        return false;
    }

    // Public static method removes an AI object from its group
    public static bool RemoveFromGroup( AICoordinator aic )
    {
        // Find the first group that it belongs to and then remove it from that group
        return RemoveFromGroup( FindGroup( aic ), aic );
    }

    // Public static method to message an AI assigned to a certain group
    public static void MessageGroup( int id, IAIMessage mess )
    {
        if( s_groups.ContainsKey( id ) )
        {
            AIGroup group = s_groups[id];
            for( int i = 0; i < group.m_objects.Count; ++i )
            {
                AICoordinator aic = group.m_objects[i];
                // Unity makes destroyed components compare equal to null, so they are skipped but
                // stay in the list.
                if( aic != null )
                {
                    mess.MessageHandler( aic );
                }
            }
        }
    }
}
