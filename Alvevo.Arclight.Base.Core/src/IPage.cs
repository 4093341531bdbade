/*
 * Exception handling that returns a bool; prompting when there is no internet is off unless
 * requested.
 */
using System;

public interface IPage
{
	bool HandleException(Exception ex, bool shouldPromptWhenNoInternet = false);   
}
