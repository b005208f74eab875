/*
 * Carries an area's name, memo, estimated time, weight, length and volume limits, price id and
 * description as public fields.
 */
namespace Primary.ViewModels.LineChinel
{
    public class AreaAddParam
    {
        public int areaId;
        public string name;
        public string memo;
        public string estimatedTime;
        public decimal weightLimit;
        public decimal lengthLimit;
        public decimal volumeLimit;
        public int priceId;
        public string description;
    }
}
