/// <summary>
/// First and last name input, with a flag for last-name visibility and a FirstNameText string.
/// </summary>
public interface IFullNamesInput
{
	string FirstName { get; set; }
    string LastName { get; set; }
    bool IsLastNameVisible { get; }
    string FirstNameText { get; }
}
