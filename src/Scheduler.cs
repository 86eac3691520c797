/*
 * Round-robin queue of items kept as a ring inside a List, with tokens serving as removal handles.
 * Removing an item leaves a shared empty sentinel in its slot, and Pending, Peek and Pop skip
 * sentinels at the head before reading. Cycling pops the head and queues it again at the tail.
 */
using System;
using System.Collections.Generic;

public class Scheduler<T>
{
	public class Token : ScheduleToken
	{
		public T m_item = default(T);

		public Token()
		{
		}
		
		public Token(T item)
		{
			m_item = item;
		}
	};
	
	private int m_cursor;
	/// <summary>
	/// Number of occupied slots from m_cursor onward, including removed sentinels that have not yet
	/// been skipped.
	/// </summary>
	private int m_count;
	private List<Token> m_schedule;
	
	public Scheduler(int initCap)
	{
		m_cursor = 0;
		m_count = 0;
		
		// add the list
		m_schedule = new List<Token>(initCap);
	}
	
	private static Token s_empty = new Token();
	
	public bool Contains(ScheduleToken token)
	{
		Token tok = (Token)token;
		return m_schedule.Contains(tok);
	}
	
	public void Adjust(ScheduleToken token, T item)
	{
		Token tok = (Token)token;
		tok.m_item = item;
		// A popped token is queued again; a token still queued only has its item swapped.
		if (tok.Done)
		{
			tok.m_done = false;
			AddToken(tok);
		}
	}

	public Token Add(T item)
	{
		Token newToken = new Token(item);
		
		AddToken(newToken);
		
		return newToken;
	}
	
	// adds a new item to the schedule
	private void AddToken(Token token)
	{
		// When the ring is full, inserting at the cursor puts the token at the tail, and the
		// cursor moves on one to stay on the same head. Example: [A,B,C] with head B; adding D
		// gives [A,D,B,C] with head B, so the order is B,C,A,D.
		if (m_count + 1 > m_schedule.Count)
		{
			m_schedule.Insert(m_cursor, token);
			m_cursor = (m_cursor + 1) % m_schedule.Count;
		}
		else
		{
			int at = (m_cursor + m_count) % m_schedule.Count;
			m_schedule[at] = token;
		}
		
		++m_count;
	}
	
	// remove an item by its token
	public bool Remove(ScheduleToken token)
	{
		for (int i=0; i<m_schedule.Count; ++i)
		{
			if (m_schedule[i] == token)
			{
				// The count is not reduced here; the sentinel is dropped once it reaches the head.
				m_schedule[i] = s_empty;
				return true;
			}
		}
		return false;
	}
	
	private void PopAllEmpty()
	{
		while (m_count > 0 && m_schedule[m_cursor] == s_empty)
		{
			m_cursor = (m_cursor + 1) % m_schedule.Count;
			--m_count;
		}
	}
	
	public bool Pending
	{
  	  get
  	  {
  	  	PopAllEmpty();
  	  	return m_count > 0;
  	  }
	}
	
	public Token PeekScheduleToken()
	{
  	  PopAllEmpty();
	  if (m_count > 0)
	  {
		return m_schedule[m_cursor];
	  }
	  return s_empty;
	}
	
	public Token PopScheduleToken()
	{
  	  PopAllEmpty();
	  if (m_count > 0)
	  {
		Token schedItem = m_schedule[m_cursor];
		m_schedule[m_cursor] = s_empty;
		
		m_cursor = (m_cursor + 1) % m_schedule.Count;
		--m_count;
		
		schedItem.m_done = true;
		
		return schedItem;
	  }
	  return s_empty;
	}
	
	public Token CycleScheduleToken()
	{
		Token token = PopScheduleToken();
		token.m_done = false;
		AddToken(token);
		return token;
	}
	
	public T PeekSchedule()
	{
		Token token = PeekScheduleToken();
		return token.m_item;
	}
	
	public T PopSchedule()
	{
		Token token = PopScheduleToken();
		return token.m_item;
	}
	
	public T CycleSchedule()
	{
		Token token =  CycleScheduleToken();
		return token.m_item;
	}
};
