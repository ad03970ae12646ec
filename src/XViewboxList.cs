/*
 * Fills the slots of the XList on the same GameObject from item data, one slot per entry. With
 * resize_list_size the list is first resized to the data count; otherwise extra slots are cleared
 * and entries beyond the slot count are dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class XViewboxList : XUIBehaviour 
{
	public void SetItemList(List<JsonTree> item_list, bool resize_list_size)
	{
		try
		{
			XList xlist = GetComponent<XList>();

			if (resize_list_size)
			{
				xlist.Resize(item_list.Count);
			}
			
			for (int i=0; i<xlist.count; ++i)
			{
				XViewBox viewbox = xlist[i].GetComponent<XViewBox>();

				if (i < item_list.Count)
				{
					viewbox.SetItem(item_list[i]);
				}
				else
				{
					viewbox.Clear();
				}
			}
		}
		catch(System.Exception e)
		{
			// Any failure is logged, and slots not yet reached keep their previous contents.
			GlobalManager.LogException(e);
		}
	}
	
	public void SetItemList(List<string> item_list, bool resize_list_size)
	{
		// Converts the strings through JsonTree.ToID_CountArray and passes the result to the
		// overload matching its type.
		SetItemList(JsonTree.ToID_CountArray(item_list), resize_list_size);
	}

	public void SetItemList(List<ID_Count> item_list, bool resize_list_size)
	{
		try
		{
			XList xlist = GetComponent<XList>();

			if (resize_list_size)
			{
				xlist.Resize(item_list.Count);
			}
			
			for (int i=0; i<xlist.count; ++i)
			{
				XItemCount item = xlist[i].GetComponent<XItemCount>();

				if (i < item_list.Count)
				{
					// Each slot must carry an XItemCount component.
					item.SetItemCount(item_list[i].id, item_list[i].count);
				}
				else
				{
					item.Clear();
				}
			}
		}
		catch(System.Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
}
