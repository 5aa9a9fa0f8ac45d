/// <summary>
/// Callback for the pick-up of a BonusCoinItem, passed in as sender.
/// </summary>
public interface BonusCoinItemDelegate
{
	void OnBonusCoinItemPickUp(BonusCoinItem sender);
}
