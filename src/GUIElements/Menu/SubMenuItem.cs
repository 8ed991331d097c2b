/*
 * Menu entry that carries a nested menu element; MenuRibbon toggles Opened on Enter and shows
 * SubMenu while it is open. The shortcut constructor enables UseShortCut; otherwise the default
 * key A is ignored.
 */
namespace EthernetLoggerCLI.GUIElements.Menu;
public class SubMenuItem : IMenuItem {
	public string Name { get; set; } = string.Empty;
	public bool Enabled { get; set; } = true;
	public bool Opened { get; set; } = false;
	public bool Selected { get; set; } = false;
	public bool UseShortCut { get; set; } = false;
	public ConsoleKey ShortCut { get; } = ConsoleKey.A;
	public MenuElement SubMenu { get; }
	public IMenuItem? NextItem { get; set; }
	public IMenuItem? PrevItem { get; set; }

	public SubMenuItem(string name, MenuElement subMenu) {
		Name = name;
		SubMenu = subMenu;
	}
	public SubMenuItem(string name, MenuElement subMenu, ConsoleKey shortCut) : this(name, subMenu) {
		UseShortCut = true;
		ShortCut = shortCut;
	}
}
