/*
 * Base for text prompts: typed characters are appended to a shared input buffer that subclasses
 * read, validate and clear.
 */
namespace EthernetLoggerCLI.GUIElements.Menu;

public abstract class MenuPrompt : MenuElement {
	protected string _userText = string.Empty;
	protected string _userInput = string.Empty;

	public MenuPrompt(MainFrame mainFrame, MenuPosition menuPosition, string userTextMarkup) : base(mainFrame, menuPosition) {
		_userText = userTextMarkup;
	}

	public override bool CharPressed(char ch) {
		_userInput += ch;
		return true;
	}

	public override bool BackspacePressed() {
		if(_userInput.Length > 0) {
			// Backspace on empty input changes nothing but still returns true.
			_userInput = _userInput.Remove(_userInput.Length - 1, 1);
		}
		return true;
	}

}
