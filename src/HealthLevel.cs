/*
 * Three severity levels, from OK through WARNING to ERROR.
 */
namespace EthernetLoggerCLI;
public enum HealthLevel
{
	OK,
	WARNING,
	ERROR,
}
