/*
 * A radio swatch button that tracks whether the pointer is over it. Move, drag or press sets the
 * flag, and moving or releasing off clears it. The tooltip delegates fire only when the flag
 * changes, and each receives this swatch.
 */
using UnityEngine;

public class oobUIVehicleCustomizeColorSwatch : UIRadioBtn 
{
	public delegate void ToolTipDelegate(oobUIVehicleCustomizeColorSwatch button);
	
	public ToolTipDelegate toolTipOnOver;
	public ToolTipDelegate toolTipOnOut;
	
	bool over = false;
	
	public override void OnInput(POINTER_INFO ptr)
	{
		base.OnInput(ptr);
		
		bool wasOver = over;
		
		// While the swatch is hidden, the flag keeps its value, so no tooltip event fires.
		if(!IsHidden())
		{
			switch(ptr.evt)
			{
			case POINTER_INFO.INPUT_EVENT.MOVE:
			case POINTER_INFO.INPUT_EVENT.DRAG:
			case POINTER_INFO.INPUT_EVENT.PRESS:
				over = true;
				break;
				
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				over = false;
				break;
			}
		}
		
		if(wasOver != over)
		{
			if(over)	OnOver(ptr);
			else		OnOut(ptr);
		}
	
	}
	
	protected virtual void OnOut(POINTER_INFO ptr)
	{
		if(toolTipOnOut != null)
		{
			toolTipOnOut.Invoke(this);
		}
	}

	protected virtual void OnOver(POINTER_INFO ptr)
	{
		if(toolTipOnOver != null)
		{
			toolTipOnOver.Invoke(this);
		}
	}
}
