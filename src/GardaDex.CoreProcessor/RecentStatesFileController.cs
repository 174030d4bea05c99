/*
 * Stores a saving total and a list of recent actions in one file: an 8-byte unsigned integer
 * first, then one UTF-8 text line per action with eight comma-separated fields. The constructor
 * reads the file into CurrentSaving and _RecentActions and drops lines that cannot be parsed.
 * Either save method replaces one of those two members and then rewrites the whole file from both,
 * so the other part is written back unchanged. The static CreateDefaultFile overloads write a file
 * with no actions, which the constructor can then open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace GardaDex.CoreProcessor {
    public class RecentStatesFileController {
        // ファイルの仕様
        // ulong:currentsaving
        // result:RecentAction:linebreaks

        private const string RECENTACTIONS_ELEMENT_SPLITTER_CHAR = ",";

        public ulong CurrentSaving { get; private set; }
        private string _FilePath;
        /// <summary>
        /// Set by loading and replaced by SaveNewRecentActions; every write serializes this array
        /// together with CurrentSaving.
        /// </summary>
        private ActionOfElement[] _RecentActions;

        /// <summary>
        /// UTF-8 without a byte order mark, so the text section begins right after the 8-byte
        /// number; a new instance is built on each access.
        /// </summary>
        private static Encoding _EncodingToUse {
            get { return new UTF8Encoding(false); }
        }
 
        #region Get things

        public int RecentActionsCount {
            get { return this._RecentActions.Length; }
        }

        public ActionOfElement GetRecentActionByIndex(int index) {
            return this._RecentActions[index];
        }

        /// <summary>
        /// Returns a new array, so callers can change it without touching the stored list; since
        /// ActionOfElement is a struct, the elements are copied by value too.
        /// </summary>
        public ActionOfElement[] GetRecentActionsCopy() {
            ActionOfElement[] forReturnValue = new ActionOfElement[this._RecentActions.Length];
            this._RecentActions.CopyTo(forReturnValue, 0);


            return forReturnValue;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Loads the file immediately; FileMode.Open throws if the file is missing, so a new path
        /// needs CreateDefaultFile first.
        /// </summary>
        public RecentStatesFileController(string filePath) {
            this._FilePath = filePath;
            this._LoadFileAndSetMembers(this._FilePath);
        }

        private void _LoadFileAndSetMembers(string filePath) {
            using (FileStream file = File.Open(this._FilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                using (BinaryReader binaryReader = new BinaryReader(file)) {

                    // BinaryReader reads the first 8 bytes as a little-endian ulong; a file
                    // shorter than that throws EndOfStreamException.
                    this.CurrentSaving = binaryReader.ReadUInt64();

                    List<ActionOfElement> recentActions = new List<ActionOfElement>();

                    // The text reader continues on the same stream after those 8 bytes and treats
                    // everything after them as lines of actions.
                    using (StreamReader streamReader = new StreamReader(file,
                        _EncodingToUse)) {

                        // read recentActions
                        while (!(streamReader.EndOfStream)) {
                            ActionOfElement actionOfElement = new ActionOfElement();

                            // ReadLine
                            string readString = streamReader.ReadLine();
                            // elements
                            string[] elements = readString.Split(new string[] { RECENTACTIONS_ELEMENT_SPLITTER_CHAR }, StringSplitOptions.None);

                            // convert unknown or add or remove or edit
                            switch (elements[0].ToUpperInvariant()) {
                                case "UNKNOWN":
                                    actionOfElement.Type = ActionOfElement.ActionType.Unknown;
                                    break;
                                case "ADD":
                                    actionOfElement.Type = ActionOfElement.ActionType.Add;
                                    break;
                                case "REMOVE":
                                    actionOfElement.Type = ActionOfElement.ActionType.Remove;
                                    break;
                                case "EDIT":
                                    actionOfElement.Type = ActionOfElement.ActionType.Edit;
                                    break;
                                default:
                                    // cannot convert
                                    continue;
                            }

                            // convert years
                            try {
                                actionOfElement.ContainedMonthOfElement = new YearsAndMonths() {
                                    Years = ushort.Parse(elements[1], System.Globalization.NumberStyles.None),
                                    Months = byte.Parse(elements[2], System.Globalization.NumberStyles.None)
                                };

                                actionOfElement.Years = ushort.Parse(elements[3], System.Globalization.NumberStyles.None);
                                actionOfElement.Months = byte.Parse(elements[4], System.Globalization.NumberStyles.None);
                                actionOfElement.Days = byte.Parse(elements[5], System.Globalization.NumberStyles.None);
                                actionOfElement.Hours = byte.Parse(elements[6], System.Globalization.NumberStyles.None);
                                actionOfElement.Minutes = byte.Parse(elements[7], System.Globalization.NumberStyles.None);
                            } catch (InvalidCastException) {
                                // cannot convert
                                continue;
                            } catch (FormatException) {
                                continue;
                            } catch (OverflowException) {
                                continue;
                            } catch (IndexOutOfRangeException) {
                                continue;
                            }

                            // add to recentActions
                            recentActions.Add(actionOfElement);
                        }
                    }

                    // Only fully parsed lines are kept, in file order; the next save rewrites the
                    // file without the dropped ones.
                    this._RecentActions = recentActions.ToArray();
                }
            }
        }

        #endregion

        #region Save things

        /// <summary>
        /// Rewrites the whole file, so the current recent actions are written again along with the
        /// new value.
        /// </summary>
        public void SaveNewCurrentSaving(ulong value) {
            this.CurrentSaving = value;
            this._CreateNewFileWithWrite();
        }

        /// <summary>
        /// Keeps the caller's array itself rather than a copy, so later changes to it show up in
        /// RecentActionsCount, GetRecentActionByIndex and the next save.
        /// </summary>
        public void SaveNewRecentActions(ActionOfElement[] source) {
            this._RecentActions = source;
            this._CreateNewFileWithWrite();
        }

        private void _CreateNewFileWithWrite() {
            _CreateNewFileByArguments(this._FilePath, this.CurrentSaving, this._RecentActions);
        }

        #endregion

        /// <summary>
        /// FileMode.Create creates or truncates the file, so each write replaces all of its
        /// contents; the layout mirrors what _LoadFileAndSetMembers reads.
        /// </summary>
        private static void _CreateNewFileByArguments(string filePath, ulong currentSaving, ActionOfElement[] recentActions) {
            using (FileStream stream = File.Open(filePath, FileMode.Create, FileAccess.Write)) {
                using (BinaryWriter binaryWriter = new BinaryWriter(stream)) {
                    // save currentsaving
                    binaryWriter.Write(currentSaving);

                    // result:RecentAction:linebreaks
                    // write textfile
                    using(StreamWriter streamWriter = new StreamWriter(stream, _EncodingToUse)) {
                        // write recentActions
                        foreach (ActionOfElement recentAction in recentActions) {
                            // write each element texts
                            string[] recentActionTexts = new string[8];

                            // write Unknown or Add or Remove or Edit
                            switch (recentAction.Type) {
                                case ActionOfElement.ActionType.Unknown:
                                    recentActionTexts[0] = "UNKNOWN";
                                    break;
                                case ActionOfElement.ActionType.Add:
                                    recentActionTexts[0] = "ADD";
                                    break;
                                case ActionOfElement.ActionType.Remove:
                                    recentActionTexts[0] = "REMOVE";
                                    break;
                                case ActionOfElement.ActionType.Edit:
                                    recentActionTexts[0] = "EDIT";
                                    break;
                                default:
                                    // An ActionType value outside the four named members has no
                                    // keyword and throws before its line is written.
                                    throw new InvalidCastException();
                            }

                            // write years
                            recentActionTexts[1] = recentAction.ContainedMonthOfElement.Years.ToString();
                            recentActionTexts[2] = recentAction.ContainedMonthOfElement.Months.ToString();

                            recentActionTexts[3] = recentAction.Years.ToString();
                            recentActionTexts[4] = recentAction.Months.ToString();
                            recentActionTexts[5] = recentAction.Days.ToString();
                            recentActionTexts[6] = recentAction.Hours.ToString();
                            recentActionTexts[7] = recentAction.Minutes.ToString();

                            // write these texts
                            streamWriter.WriteLine(string.Join(RECENTACTIONS_ELEMENT_SPLITTER_CHAR, recentActionTexts));
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes a file holding a saving of 0 and no actions, which the constructor loads as an
        /// empty list.
        /// </summary>
        public static void CreateDefaultFile(string filePath) {
            _CreateNewFileByArguments(filePath, 0, new ActionOfElement[] { });
        }
        public static void CreateDefaultFile(string filePath, ulong currentSaving) {
            _CreateNewFileByArguments(filePath, currentSaving, new ActionOfElement[] { });
        }
    }
}
