/*
 * A bottom tab item whose page loads asynchronously through LoadPageAsync.
 */
using System.Threading.Tasks;

public interface IBottomTabViewItem
{
	Task LoadPageAsync();
}
