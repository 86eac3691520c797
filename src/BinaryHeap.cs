using System;
using System.Collections.Generic;

public class BinaryHeap<T, Comp>
	where Comp : IComparer<T>, new()
{
	static Comp comp = new Comp();
	
	List<T> m_list;
	
	public BinaryHeap()
	{
		m_list = new List<T>();
	}
	public BinaryHeap(int capacity)
	{
		m_list = new List<T>(capacity);
	}
	
	// move the last element up the heap if necessary
	private void MoveLastUp()
	{
		int i = m_list.Count - 1;
		while (i > 0)
		{
			int parentI = ((i - 1) & ~0x1) >> 1;
			bool moveUp = comp.Compare(m_list[i], m_list[parentI]) < 0;
			if (moveUp)
			{
				T t = m_list[i];
				m_list[i] = m_list[parentI];
				m_list[parentI] = t;
				
				i = parentI;
			}
			else
			{	// passed the test: early, quit
				break;
			}
		}
	}
	
	// move the first element down the heap if necessary
	private void MoveFirstDown()
	{
		int i = 0;
		while (i < m_list.Count)
		{
			int leftI = (i << 1) + 1;
			int rightI = leftI + 1;
			
			bool moveLeftDown = leftI < m_list.Count && comp.Compare(m_list[i], m_list[leftI]) > 0;
			bool moveRightDown = rightI < m_list.Count && comp.Compare(m_list[i], m_list[rightI]) > 0;
			
			// move down left right only if two are available for swapping
			// I.E. find smallest for swapping and making sure parent is smaller
			if (moveLeftDown && moveRightDown)
			{
				if (comp.Compare(m_list[leftI], m_list[rightI]) < 0)
				{
					moveRightDown = false;
				}
				else
				{
					moveLeftDown = false;
				}
			}
			
			if (moveLeftDown)
			{
				T t = m_list[i];
				m_list[i] = m_list[leftI];
				m_list[leftI] = t;
				
				i = leftI;
			}
			else if (moveRightDown)
			{
				T t = m_list[i];
				m_list[i] = m_list[rightI];
				m_list[rightI] = t;
				
				i = rightI;
			}
			else
			{	// passed the test: early, quit
				break;
			}
		}
	}
		
	// push an item into the heap
	public void Push(T item)
	{
		m_list.Add(item);
		
		MoveLastUp();
	}
	
	// pop the least item off the heap
	public T Pop()
	{
		T item = m_list[0];
		if (m_list.Count > 1)
		{
			m_list[0] = m_list[m_list.Count-1];
		}
		m_list.RemoveAt(m_list.Count-1);
		
		MoveFirstDown();
		return item;
	}
	
	// Clear
	public void Clear()
	{
		m_list.Clear();
	}
	
	// Not Empty
	public bool NotEmpty
	{
		get { return m_list.Count != 0; }
	}
}
