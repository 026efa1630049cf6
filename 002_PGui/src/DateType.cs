/*
 * Declares the DateType enum with the two values Date and Tag.
 */
namespace PGui
{
    public enum DateType { Date, Tag }
}
