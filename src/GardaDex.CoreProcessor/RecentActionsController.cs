/*
 * Keeps recent actions in memory, newest first, capped at a maximum count. The constructor takes
 * up to that many from the data controller, in the order it returns them. Each added action goes
 * to the front, the last one drops off when the list is full, and the whole list is then saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GardaDex.CoreProcessor {
    public class RecentActionsController {
        private RecentActionsDataController _Controller;
        private byte _ActionsMaxCount;
        
        private LinkedList<ActionOfElement> _Actions;

        public ActionOfElement[] GetActions() {
            return this._Actions.ToArray();
        }

        public RecentActionsController(RecentActionsDataController controller, byte actionsMaxCount) {
            this._Controller = controller;
            this._ActionsMaxCount = actionsMaxCount;

            this._Actions = new LinkedList<ActionOfElement>();

            ActionOfElement[] recentActions = this._Controller.LoadActions();
            for (byte index = 0; index < recentActions.Length && index < this._ActionsMaxCount ; index++) {
                this._Actions.AddLast(recentActions[index]);
            }
        }

        public void AddActionAndSave(ActionOfElement action) {
            // With a maximum of 3 and the list [A,B,C], adding D gives [D,A,B]; with a maximum of
            // 0 the new action is removed at once, so an empty list is saved.
            if (this._Actions.Count < this._ActionsMaxCount) {
                this._Actions.AddFirst(action);
            } else {
                this._Actions.AddFirst(action);
                this._Actions.RemoveLast();
            }

            this._Controller.SaveActions(this._Actions.ToArray());
        }
    }
}
