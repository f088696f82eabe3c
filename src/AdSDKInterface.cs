/// <summary>
/// An ad network's controller, as AdManager lists them in adSDKList.
/// </summary>
public interface AdSDKInterface
{
}
