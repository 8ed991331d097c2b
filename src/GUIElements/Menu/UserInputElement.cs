/*
 * Base for controls that receive key presses: every key handler returns false unless a subclass
 * overrides it. The menu classes override only the keys they act on and return a flag that their
 * callers receive.
 */
using EthernetLoggerCLI.GUIElements.Menu;
using Spectre.Console;

namespace EthernetLoggerCLI.GUIElements.Menu;
public abstract class UserInputElement : GUIControl {
	protected UserInputElement(MainFrame mainFrame) : base(mainFrame) { }

	public virtual bool LeftArrowPressed() {
		return false;
	}
	public virtual bool RightArrowPressed() {
		return false;
	}
	public virtual bool DownArrowPressed() {
		return false;
	}
	public virtual bool UpArrowPressed() {
		return false;
	}
	public virtual bool EnterPressed() {
		return false;
	}
	public virtual bool BackspacePressed() {
		return false;
	}
	public virtual bool EscapePressed() {
		return false;
	}
	public virtual bool CharPressed(char ch) {
		return false;
	}
	public virtual bool FButtonPressed(ConsoleKey fKey) {
		return false;
	}
}
