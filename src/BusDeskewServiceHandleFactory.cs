/// <summary>
/// Creates handles for instances of BusDeskewService
/// </summary>
public partial class BusDeskewServiceHandleFactory
{

}
