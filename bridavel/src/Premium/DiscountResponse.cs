namespace bridavel.Premium
{
    // The discount code service's answer: 1 expired, 2 normal discount, 3 full discount.
    public class DiscountResponse
    {
        public int result { get; set; }
    }
}
