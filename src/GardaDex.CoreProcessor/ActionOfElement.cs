/*
 * Plain value record for one recent action: an ActionType, a YearsAndMonths value and five numeric
 * fields, each stored as one comma-separated text field.
 */
using System;

namespace GardaDex.CoreProcessor {
    public struct ActionOfElement {
        public enum ActionType : byte { Unknown, Add, Remove, Edit }
        public ActionType Type;
        public YearsAndMonths ContainedMonthOfElement;
        public ushort Years;
        public byte Months;
        public byte Days;
        public byte Hours;
        public byte Minutes;
    }
}
