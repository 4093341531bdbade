/*
 * Kinds of checkout add-on input, numbered 1 to 5, so 0 is unnamed.
 */
using LiteDB;
using Newtonsoft.Json;

public enum CheckoutAddonTypes
{
    FileType = 1,
    SelectType = 2,
    CustomerType = 3,
    TextType = 4,
    DateType = 5
}
