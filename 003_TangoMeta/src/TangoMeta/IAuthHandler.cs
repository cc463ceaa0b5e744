/*
 * Contract that turns an FTangoAuth request into an FTangoSession in three ways.
 */
namespace TangoMeta
{
    public interface IAuthHandler
    {
		FTangoSession Handle( FTangoAuth auth );
		FTangoSession CreateSerenityAccount( FTangoAuth auth );
		FTangoSession CanAuth( FTangoAuth auth );
    }
}
