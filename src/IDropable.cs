/*
 * Contract for objects that react when a dragged DnDObject hovers over them or is dropped at a
 * raycast hit.
 */
using UnityEngine;
using MB_DragNDrop;

public interface IDropable
{
	void setDragOver(RaycastHit hit, DnDObject dndObject, bool b);
	void setDrop(RaycastHit hit, DnDObject dndObject);
}
