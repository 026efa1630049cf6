/*
 * Three kinds of day that time line items are told apart by.
 */
namespace PGui;

public enum TimeLineItemType { Normal, Weekend, SpecialDay }
