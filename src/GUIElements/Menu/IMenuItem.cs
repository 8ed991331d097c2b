/*
 * Menu entry contract: name, open and selected flags, optional shortcut key, and links to
 * neighbouring entries.
 */
namespace EthernetLoggerCLI.GUIElements.Menu;
public interface IMenuItem {
	string Name { get; }
	bool Opened { get; }
	bool Selected { get; set; }
	bool UseShortCut { get; set; }
	ConsoleKey ShortCut { get; }
	IMenuItem? NextItem{ get; set; }
	IMenuItem? PrevItem{ get; set; }
}
