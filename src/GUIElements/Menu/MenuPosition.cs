/*
 * Names the two positions a menu element is constructed with.
 */
namespace EthernetLoggerCLI.GUIElements.Menu;
public enum MenuPosition {
	ProgramMenu,
	PageMenu,
}
