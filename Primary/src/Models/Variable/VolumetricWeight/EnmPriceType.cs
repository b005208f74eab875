namespace Primary.Models.Variable.VolumetricWeight
{
    /// <summary>
    /// How a channel prices a parcel (t_express_model.volumetric_type, Lang.Enum.VolumetricType.N).
    /// </summary>
    public enum EnmPriceType
    {
        Weight = 0,
        Quality = 1
    }
}
