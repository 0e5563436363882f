/*
 * Typed list of NodeItem built on CollectionBase; the indexer casts each stored object back to
 * NodeItem, and Swap exchanges two entries in place.
 */
using System;
using System.Collections;

namespace BelneVel.EscDiagnosis
{
	public class NodeItemList: CollectionBase
	{
		public NodeItemList()
		{
		}

		public virtual void Add(NodeItem value)
		{
			List.Add(value);
		}
		public virtual NodeItem this[int index] 
		{
			get 
			{ 
				return (NodeItem) List[index]; 
			}
			set 
			{
				List[index] = value; 
			}
		}

		public virtual void Remove(NodeItem value)
		{
			List.Remove(value);
		}
		/// <summary>
		/// Returns false and changes nothing when either index is negative or not below Count; for
		/// example, with Count 3, Swap(0, 3) fails. Equal indices succeed and leave the list as it
		/// was.
		/// </summary>
		public bool Swap(int pos1, int pos2)
		{
			object tmp;

			if(pos1 < 0 || pos2 < 0)
			{
				return false;
			}
			if(pos1 >= List.Count || pos2 >= List.Count)
			{
				return false;
			}

			tmp = List[pos1];
			List[pos1] = List [pos2];
			List[pos2] = tmp;

			return true;
		}
	}
}
