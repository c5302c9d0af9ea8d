/*
 * Two buyer segments, each defined by a minimum amount of money spent.
 */
namespace PearlsPeril.Config{
public class BuyerSegmentationConfig
{
	public BuyerSegmentationConfigEntry big_spender;
	public BuyerSegmentationConfigEntry vip;
}

public class BuyerSegmentationConfigEntry {
	public float min_money_spent;
}

}
