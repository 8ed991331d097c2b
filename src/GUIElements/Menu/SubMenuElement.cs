/*
 * Base for menu elements that expose a nested element through SubMenu, which only subclasses can
 * reassign.
 */
namespace EthernetLoggerCLI.GUIElements.Menu;
public abstract class SubMenuElement : MenuElement {
	public MenuElement SubMenu { get; protected set; }

	protected SubMenuElement(MainFrame mainFrame, MenuElement subMenu, MenuPosition menuPosition) : base(mainFrame, menuPosition) {
		SubMenu = subMenu;
	}
}
