/*
 * Draws a one-line horizontal menu of entries and routes arrow, Enter and F-key presses to them.
 * Entries are kept in insertion order and chained through PrevItem and NextItem, which the arrow
 * keys follow. The CurrentSelected setter moves the Selected flag from the old entry to the new
 * one. Enter either runs a CommandItem's delegate or toggles a SubMenuItem and exposes its element
 * as SubMenu. When the full ribbon is wider than the console, Refresh draws a window around the
 * selected entry, with arrows marking hidden entries.
 */
using GeneSys;
using Spectre.Console;
using System.Text;

namespace EthernetLoggerCLI.GUIElements.Menu;

/// <summary>
/// Menu entry that runs a delegate when chosen; only the shortcut constructor turns UseShortCut on.
/// </summary>
public class CommandItem : IMenuItem {
	private Func<bool> _command;

	public string Name { get; set; } = string.Empty;
	public bool Opened { get; set; } = false;
	public bool Selected { get; set; } = false;
	public bool UseShortCut { get; set; } = false;
	public ConsoleKey ShortCut { get; } = ConsoleKey.A;
	public IMenuItem? NextItem { get; set; }
	public IMenuItem? PrevItem { get; set; }

	public CommandItem(string name, Func<bool> command) {
		Name = name;
		_command = command;
	}

	public CommandItem(string name, Func<bool> command, ConsoleKey shortCut) : this(name, command) {
		UseShortCut = true;
		ShortCut = shortCut;
	}

	/// <summary>
	/// Returns the delegate's result, which MenuRibbon hands back from EnterPressed; false when no
	/// delegate is set.
	/// </summary>
	public bool ExecuteCommand() {
		if(_command is not null) {
			return _command();
		}
		return false;
	}
}

public class MenuRibbon : SubMenuElement {

	private IMenuItem? _currentSelected;
	public IMenuItem? CurrentSelected {
		get { return _currentSelected; }
		// Assigning a different entry clears the old entry's Selected flag and sets the new one's;
		// the value must be non-null.
		private set {
			if(_currentSelected != value) {
				if(_currentSelected != null) {
					_currentSelected.Selected = false;
				}
				_currentSelected = value;
				_currentSelected!.Selected = true;
			}
		}
	}

	private List<IMenuItem> _items = new List<IMenuItem>();


	public MenuRibbon(MainFrame mainFrame) : base(mainFrame, null!, MenuPosition.ProgramMenu) {
	}

	/// <summary>
	/// A duplicate is not added again, but selection is still resynchronised. A new entry is linked
	/// after the previous last one, e.g. adding C to [A, B] sets C.PrevItem to B and B.NextItem to
	/// C.
	/// </summary>
	public void AddMenuItem(IMenuItem menuItem) {
		if(!_items.Contains(menuItem)) {
			_items.Add(menuItem);
			if(_items.Count > 1) {
				menuItem.PrevItem = _items[^2];
				_items[^2].NextItem = menuItem;
			}
		}
		setCurrentSelected();
	}

	/// <summary>
	/// Returns false while the selected entry is open; at the first entry it returns true without
	/// moving.
	/// </summary>
	public override bool LeftArrowPressed() {
		if(CurrentSelected == null || !CurrentSelected.Selected) {
			setCurrentSelected();
		}
		if(CurrentSelected!.Opened) {
			return false;
		} else if(CurrentSelected!.PrevItem == null) {
			return true;
		}

		CurrentSelected = CurrentSelected!.PrevItem!;
		return true;
	}

	/// <summary>
	/// Mirror of LeftArrowPressed along NextItem; stays on the last entry.
	/// </summary>
	public override bool RightArrowPressed() {
		if(CurrentSelected == null || !CurrentSelected.Selected) {
			setCurrentSelected();
		}
		if(CurrentSelected!.Opened) {
			return false;
		} else if(CurrentSelected!.NextItem == null) {
			return true;
		}

		CurrentSelected = CurrentSelected!.NextItem!;
		return true;
	}

	/// <summary>
	/// Opening a SubMenuItem points SubMenu at its element, and a second Enter closes it and sets
	/// SubMenu to null; other entry types return false.
	/// </summary>
	public override bool EnterPressed() {
		if(CurrentSelected == null) {
			setCurrentSelected();
		}

		if(CurrentSelected is CommandItem commandItem) {
			return commandItem.ExecuteCommand();
		}

		if(CurrentSelected is SubMenuItem subMenuItem) {
			subMenuItem.Opened = !subMenuItem.Opened;
			if(CurrentSelected!.Opened) {
				SubMenu = subMenuItem.SubMenu;
			} else {
				SubMenu = null!;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// While an entry is open, only its own shortcut acts, through EnterPressed; other F-keys
	/// return true. Otherwise the first entry with a matching shortcut is selected and activated,
	/// and false is returned if none matches.
	/// </summary>
	public override bool FButtonPressed(ConsoleKey fKey) {
		if(CurrentSelected == null) {
			setCurrentSelected();
		}

		if(CurrentSelected!.Opened) {
			if(CurrentSelected!.UseShortCut && CurrentSelected!.ShortCut == fKey) {
				return EnterPressed();
			}
			return true;
		} else {
			bool toReturn = false;
			foreach(IMenuItem item in _items) {
				if(item.UseShortCut && item.ShortCut == fKey) {
					CurrentSelected = item;
					toReturn = EnterPressed();
					break;
				}
			}
			return toReturn;
		}
	}

	public override void Refresh(int AvailableWidth, int StartPositionHeight, int StopPositionHeight) {
		Markup toDrawFull = genMenuRibbon(_items, AvailableWidth, false, false);
		if(toDrawFull.Length > AvailableWidth) {
			List<IMenuItem> itemsLeft = new List<IMenuItem>();
			List<IMenuItem> itemsRight = new List<IMenuItem>();
			IMenuItem? currentSelected = null;

			// Splits the entries around the first Selected one: those before it go to itemsLeft,
			// those after it to itemsRight.
			foreach(IMenuItem item in _items) {
				if(currentSelected == null) {
					if(!item.Selected) {
						itemsLeft.Add(item);
					} else {
						currentSelected = item;
					}
				} else {
					itemsRight.Add(item);
				}
			}

			Markup drawBuffer = null!;
			List<IMenuItem> itemsToDraw = new List<IMenuItem>();

			// Selection comes first: right-hand entries are added one at a time, with a right
			// arrow unless the last one is reached; on overflow the newest entry is dropped and
			// the arrow kept.
			if(itemsLeft.Count == 0) {
				itemsToDraw.Add(currentSelected!);
				foreach(IMenuItem itemRight in itemsRight) {
					itemsToDraw.Add(itemRight);
					if(itemRight != itemsRight.Last()) {
						drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, false, true);
					} else {
						drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, false, false);
					}
					if(drawBuffer.Length > AvailableWidth) {
						itemsToDraw.Remove(itemsToDraw.Last());
						drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, false, true);
						break;
					}
				}
				// A single item has nothing to its right, so the buffer is still unset.
				if(drawBuffer == null!) {
					drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, false, false);
				}
			} else {
				// Start from the nearest left neighbour plus the selection, then grow rightwards
				// as above. For [A, B, C] with C selected, the window starts as [B, C] and A is
				// hidden, so arrowLeft is true.
				itemsToDraw.Add(itemsLeft.Last());
				itemsToDraw.Add(currentSelected!);
				bool arrowLeft = itemsToDraw.First() != itemsLeft.First();
				foreach(IMenuItem itemRight in itemsRight) {
					itemsToDraw.Add(itemRight);
					if(itemRight != itemsRight.Last()) {
						drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, arrowLeft, true);
					} else {
						drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, arrowLeft, false);
					}
					if(drawBuffer.Length > AvailableWidth) {
						itemsToDraw.Remove(itemsToDraw.Last());
						drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, arrowLeft, true);
						break;
					}
				}
				if(drawBuffer == null!) {
					drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, arrowLeft, false);
				}
				bool arrowRight = false;
				if(itemsRight.Count > 0) {
					arrowRight = itemsToDraw.Last() != itemsRight.Last();
				}

				// If room remains, hidden left entries are inserted nearest first; the left arrow
				// disappears once the first entry fits, and on overflow the last insert is undone.
				if(drawBuffer.Length < AvailableWidth) {
					if(itemsToDraw.First() != itemsLeft.First()) {
						List<IMenuItem> revItemsLeft = itemsLeft.Reverse<IMenuItem>().ToList();
						revItemsLeft.RemoveAt(0);
						foreach(var item in revItemsLeft) {
							itemsToDraw.Insert(0, item);
							if(item != revItemsLeft.Last()) {
								drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, true, arrowRight);
							} else {
								drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, false, arrowRight);
							}
							if(drawBuffer.Length > AvailableWidth) {
								itemsToDraw.Remove(itemsToDraw.First());
								drawBuffer = genMenuRibbon(itemsToDraw, AvailableWidth, true, arrowRight);
								break;
							}
						}
					}
				}
			}
			AnsiConsole.Write(drawBuffer);
			GUIHelper.LineFillUp(AvailableWidth - drawBuffer.Length);
		} else {
			AnsiConsole.Write(toDrawFull);
			GUIHelper.LineFillUp(AvailableWidth - toDrawFull.Length);
		}
		// Moves to the start of the next row so the following element draws below the ribbon.
		Console.SetCursorPosition(0, Console.GetCursorPosition().Top + 1);
	}

	/// <summary>
	/// Exactly one Selected entry becomes current; with zero or several, all are cleared and the
	/// first entry is selected. At least one entry must exist, since _items[0] is read.
	/// </summary>
	private void setCurrentSelected() {
		List<IMenuItem> selectedItems = _items.FindAll((IMenuItem i) => { return i.Selected == true; });
		if(selectedItems.Count == 1) {
			CurrentSelected = selectedItems[0];
		} else {
			_items.ForEach((IMenuItem i) => { i.Selected = false; });
			_items[0].Selected = true;
			CurrentSelected = _items[0];
		}
	}

	/// <summary>
	/// The selected entry is drawn with inverted colours, and while any entry in the whole ribbon
	/// is open, unselected ones use a darker blue. Shortcut entries get their key as a prefix, e.g.
	/// "(F2) Start", and entries are separated by "|".
	/// </summary>
	private Markup genMenuRibbon(List<IMenuItem> _itemsToDraw, int AvailableWidth, bool ArrowLeft, bool ArrowRight) {
		bool anyOpened = _items.Any((i) => { return i.Opened; });

		StringBuilder markupBuilder = new StringBuilder(10_000);
		if(ArrowLeft) {
			markupBuilder.Append($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]< |[/]");
		}
		foreach(IMenuItem item in _itemsToDraw) {
			string foregroundColor = GeneSysColors.HexLightBlue;
			if(anyOpened && item.Selected == false) {
				foregroundColor = GeneSysColors.HexDeepBlue;
			}

			string markupColor = "[white on black]";
			if(item.Selected) {
				markupColor = $"[{GeneSysColors.HexBlack} on {foregroundColor}]";
			} else {
				markupColor = $"[{foregroundColor} on {GeneSysColors.HexBlack}]";
			}

			markupBuilder.Append(markupColor);
			if(item.UseShortCut==true) {
				markupBuilder.Append($"({item.ShortCut}) ");
			}
			markupBuilder.Append(item.Name);
			markupBuilder.Append("[/]");

			if(item != _itemsToDraw[^1]) {
				markupBuilder.Append($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]");
				markupBuilder.Append("|");
				markupBuilder.Append("[/]");
			}
		}
		if(ArrowRight) {
			markupBuilder.Append($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]| >[/]");
		}

		return new Markup(markupBuilder.ToString());
	}
}
