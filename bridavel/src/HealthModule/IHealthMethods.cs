/*
 * Health-data permission check plus a single write of a named entry's nutrient values, with a
 * force flag.
 */
namespace bridavel.HealthModule
{
    public interface IHealthMethods
    {
        bool HaveHealthPermission();

        void WriteData(string name, double calories, double protein, double carbs, double sugar, double fat,
            double satfat, double fiber, double sodium, bool bForce);
    }
}
