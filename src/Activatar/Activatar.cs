/*
 * Names the modules that Project.GetProjectModule can be asked for.
 */
namespace Activatar
{
	public enum lncModules { MsrmntRebars, ncmMeasurements }
}
