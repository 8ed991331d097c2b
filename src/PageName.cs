/*
 * Identifies three pages: user input, overview and program log.
 */
namespace EthernetLoggerCLI;
public enum PageName {
	UserInputPage,
	OverviewPage,
	ProgramLogPage,
}
