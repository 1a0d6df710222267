// A popup that its owner can close.
public interface IOobUIPopup
{
	void CloseBox();
}
