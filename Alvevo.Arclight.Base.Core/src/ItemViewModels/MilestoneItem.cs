/*
 * Immutable cell for a stamp-program milestone, exposing its grid column, number, reward flags,
 * update date and a popup command. The date text and label text are derived on read. The date
 * shows only when it is later than ConstantValues.NullDate. Reward cells show either the
 * fully-redeemed text or a fixed character string instead of the number.
 */
using System;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class MilestoneItem
    {
        public MilestoneItem(int column, int number, bool isReward, bool isFullyRedeemed, DateTime updatedDate, ICommand showStampProgramPopupCommand)
        {
            Column = column;
            Number = number;
            IsReward = isReward;
            IsFullyRedeemed = isFullyRedeemed;
            UpdatedDate = updatedDate;
            ShowStampProgramPopupCommand = showStampProgramPopupCommand;
        }

        public int Column { get; }
        public DateTime UpdatedDate { get; }
        public int Number { get; }
        public bool IsReward { get; }
        public bool IsFullyRedeemed { get; }
        public bool IsSmallDevice => BaseViewModel.IsASmallDevice();

        public string UpdatedDateText
        {
            get
            {
                // A date equal to or earlier than ConstantValues.NullDate gives an empty string.
                if (!IsDateVisible)
                {
                    return string.Empty;
                }

                return UpdatedDate.ToString(AppResource.MilestoneDateFormat);
            }
        }

        public bool IsDateVisible => UpdatedDate > ConstantValues.NullDate;

        public string NumberText
        {
            get
            {
                // A reward cell shows the FullyRedeemed text when fully redeemed, otherwise the
                // fixed character. A plain cell shows its number, for example 7 gives "7".
                if (IsReward)
                {
                    if (IsFullyRedeemed)
                    {
                        return AppResource.FullyRedeemed;
                    }

                    return "\uE812";
                }

                return $"{Number}";
            }
        }

        public ICommand ShowStampProgramPopupCommand { get; }
    }
}
