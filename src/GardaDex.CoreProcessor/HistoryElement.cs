/*
 * Plain record pairing an integer value with a caption and a HistoryDate.
 */
namespace GardaDex.CoreProcessor {
    public struct HistoryElement {
        public int Value;
        public string Caption;
        public HistoryDate Date; 
    }
}
