using EthernetLoggerCLI.GUIElements.Menu;
using GeneSys;
using LoggerEngine.DAQCore.Devices.ADMA;
using Spectre.Console;
using System.Net;

namespace EthernetLoggerCLI.GUIElements.Menu;

/// <summary>
/// Prompt for the device IP: arrow keys cycle through the common addresses, typing edits free text;
/// the text turns light blue when valid and red otherwise.
/// </summary>
public class IPMenuPrompt : MenuPrompt {
	/// <summary>
	/// to track if user uses arrow keys
	/// </summary>
	private int _index = -1;

	/// <summary>
	/// this are the most commont IPs used to connect
	/// </summary>
	private readonly List<string> _commonIPs = new() { "192.168.88.30", "192.168.88.31" };

	public IPMenuPrompt(MainFrame mainFrame, MenuPosition menuPosition, string userTextMarkup) : base(mainFrame, menuPosition, userTextMarkup) { }

	public override void Refresh(int AvailableWidth, int StartPositionHeight, int StopPositionHeight) {
		// With nothing typed, only a picked common address is drawn in lime; otherwise just the
		// prompt text is shown.
		if(_userInput == string.Empty) {
			if(_index != -1) {
				AnsiConsole.Write(new Markup($"{_userText} [{GeneSysColors.HexLime}]{_commonIPs[_index]}[/]"));
				GUIHelper.LineFillUp(AvailableWidth - Console.GetCursorPosition().Left);
			} else {
				AnsiConsole.Write(new Markup(_userText));
				GUIHelper.LineFillUp(AvailableWidth - Console.GetCursorPosition().Left);
			}
			return;
		}
		// IPAddress.Parse also accepts short forms such as "10.1", so the count of three dots is
		// what demands four parts.
		int count = 0;
		foreach(char c in _userInput) {
			if(c == '.') {
				count += 1;
			}
		}

		if(_index == -1) {
			IPAddress? iPAddress = getIPAddress();
			// check if ip is valid and has four parts
			if(iPAddress != null && count == 3) { 
				AnsiConsole.Write(new Markup($"{_userText}[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}] {_userInput}[/]"));
			} else {
				AnsiConsole.Write(new Markup($"{_userText}[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}] {_userInput}[/]"));
			}
		} else {
			// While an arrow selection is active, it is drawn in place of the typed text.
			AnsiConsole.Write(new Markup($"{_userText}[{GeneSysColors.HexLime} on {GeneSysColors.HexBlack}] {_commonIPs[_index]}[/]"));
		}
		GUIHelper.LineFillUp(AvailableWidth - Console.GetCursorPosition().Left);
	}

	/// <summary>
	/// Returns true even for an invalid address; the prompt then stays open because TaskDone stays
	/// false. Typed text needs four parts, as Refresh shows it.
	/// </summary>
	public override bool EnterPressed() {
		IPAddress? iPAddress = getIPAddress();
		if(iPAddress != null && (_index != -1 || _userInput.Count(c => c == '.') == 3)) {
			((AdmaDevice)_mainFrame.LoggerEngine.DAQOperations.DeviceOperations.AddDevice(GeneSys.DeviceType.ADMA)!).DefaultIP = iPAddress;
			_mainFrame.LoggerEngine.ApplicationConfiguration.SaveOperations.Save(true);
			_userInput = string.Empty;
			TaskDone = true;
		}
		return true;
	}

	public override bool EscapePressed() {
		TaskDone = true;
		return true;
	}

	/// <summary>
	/// _index cycles -1, Count-1, ..., 0, -1; -1 means free typing.
	/// </summary>
	public override bool UpArrowPressed() {
		_index--;
		if(_index < -1) {
			_index = _commonIPs.Count - 1;
		}
		return true;
	}

	/// <summary>
	/// Cycles -1, 0, ..., Count-1, -1, so both arrow directions pass through free typing.
	/// </summary>
	public override bool DownArrowPressed() {
		_index++;
		if(_index == _commonIPs.Count) {
			_index = -1;
		}
		return true;
	}

	/// <summary>
	/// Typing while a common address is picked copies it into the input, so editing starts from
	/// that address.
	/// </summary>
	public override bool CharPressed(char ch) {
		if(_index != -1) {
			_userInput = _commonIPs[_index];
			_index = -1;
		}
		return base.CharPressed(ch);
	}

	public override bool BackspacePressed() {
		if(_index != -1) {
			_userInput = _commonIPs[_index];
			_index = -1;
		}
		return base.BackspacePressed();
	}

	/// <summary>
	/// Returns an ip if available or a "null"
	/// </summary>
	/// <returns></returns>
	private IPAddress? getIPAddress() {
		try {
			if(_index == -1) {
				return IPAddress.Parse(_userInput);
			}
			return IPAddress.Parse(_commonIPs[_index]);
		} catch {
			return null;
		}
	}
}
