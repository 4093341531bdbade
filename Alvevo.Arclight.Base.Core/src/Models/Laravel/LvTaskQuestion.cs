/*
 * Bindable model for one task question. Server fields (sequence, type, text, description, required
 * flag and rule data) are mapped by JSON name. UI state such as the answer, the visibility of the
 * required-field warning, and the attachment and dropdown models is excluded from JSON. Every
 * setter compares the new value with the stored one and raises PropertyChanged only on a real
 * change. The copy constructor builds a new instance through those setters.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo.Questions;
using Alvevo.Arclight.Base.Core.Models.Laravel.RuleData;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Alvevo.Arclight.Base.Core.Models.Laravel
{
    public class LvTaskQuestion : INotifyPropertyChanged
    {
        private int _sequence;
        private string _type;
        private string _question;
        private string _description;
        private bool _isRequired;
        private LvCustomerData _data;
        private string _answerText;
        [JsonIgnore] private bool _isRequiredDisplayVisible;
        [JsonIgnore] private object _selectedDropdownOption;
        /// <summary>
        /// Both models start as new empty instances, so a freshly constructed or deserialized
        /// question has binding targets until a setter replaces them.
        /// </summary>
        private AttachmentQuestionModel _mediaQuestionModel = new AttachmentQuestionModel();
        private DropdownQuestionModel _dropdownOptionModel = new DropdownQuestionModel();

        [JsonProperty("sequence")] public int Sequence
        {
            get => _sequence;
            set
            {
                // An equal value returns early, so no PropertyChanged event fires; every setter
                // below follows the same pattern.
                if (_sequence == value)
                {
                    return;
                }

                _sequence = value;
                OnPropertyChanged(nameof(Sequence));
            }
        }

        [JsonProperty("type")] public string Type
        {
            get => _type;
            set
            {
                if (_type == value)
                {
                    return;
                }

                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        [JsonProperty("question")] public string Question
        {
            get => _question;
            set
            {
                if (_question == value)
                {
                    return;
                }

                _question = value;
                OnPropertyChanged(nameof(Question));
            }
        }

        [JsonProperty("description")] public string Description
        {
            // Besides itself, this setter notifies HasDescription and DescriptionText. Both are
            // computed from Description and have no backing field, so bindings to them would
            // otherwise go stale.
            set
            {
                if (_description == value)
                {
                    return;
                }

                _description = value;
                OnPropertyChanged(nameof(HasDescription));
                OnPropertyChanged(nameof(DescriptionText));
                OnPropertyChanged(nameof(Description));
            }
            get => _description;
        }

        [JsonProperty("required")] public bool IsRequired
        {
            get => _isRequired;
            set
            {
                if (_isRequired == value)
                {
                    return;
                }

                _isRequired = value;
                OnPropertyChanged(nameof(IsRequired));
            }
        }

        [JsonProperty("data")] public LvCustomerData Data
        {
            get => _data;
            set
            {
                // LvCustomerData does not override Equals, so this compares references: assigning
                // a different object with the same contents still raises the event.
                if (Equals(_data, value))
                {
                    return;
                }

                _data = value;
                OnPropertyChanged(nameof(Data));
            }
        }
        [JsonIgnore] public bool HasDescription => !string.IsNullOrEmpty(Description);
        /// <summary>
        /// Example: "front shelf" gives "(front shelf)", while null or empty gives an empty string.
        /// </summary>
        [JsonIgnore] public string DescriptionText => HasDescription ? "(" + Description + ")" : string.Empty;

        [JsonIgnore]
        public string AnswerText
        {
            get => _answerText;
            set
            {
                if (_answerText == value)
                {
                    return;
                }

                _answerText = value;
                OnPropertyChanged(nameof(AnswerText));
            }
        }

        [JsonIgnore]
        public bool IsRequiredDisplayVisible
        {
            set
            {
                if (_isRequiredDisplayVisible == value)
                {
                    return;
                }

                _isRequiredDisplayVisible = value;
                OnPropertyChanged(nameof(IsRequiredDisplayVisible));
            }
            get => _isRequiredDisplayVisible;
        }

        [JsonIgnore]
        public AttachmentQuestionModel MediaAttachmentModel
        {
            get => _mediaQuestionModel;
            set
            {
                if (Equals(_mediaQuestionModel, value))
                {
                    return;
                }

                _mediaQuestionModel = value;
                OnPropertyChanged(nameof(MediaAttachmentModel));
            }
        }

        [JsonIgnore]
        public DropdownQuestionModel DropdownOptionModel
        {
            get => _dropdownOptionModel;
            set
            {
                if (Equals(_dropdownOptionModel, value))
                {
                    return;
                }

                _dropdownOptionModel = value;
                OnPropertyChanged(nameof(DropdownOptionModel));
            }
        }

        /// <summary>
        /// The static Equals defers to the stored item's own Equals, so an item type that overrides
        /// it decides whether a change is raised.
        /// </summary>
        [JsonIgnore]
        public object SelectedDropdownOption
        {
            get => _selectedDropdownOption;
            set
            {
                if (Equals(_selectedDropdownOption, value))
                {
                    return;
                }

                _selectedDropdownOption = value;
                OnPropertyChanged(nameof(SelectedDropdownOption));
            }
        }
        public LvTaskQuestion()
        {
        }

        /// <summary>
        /// No handler can be attached during construction, so these setter calls raise no events.
        /// Data, DropdownOptionModel and SelectedDropdownOption end up referring to the same
        /// objects as the source. Only MediaAttachmentModel gets a new instance, built from the
        /// source's model. A null argument throws NullReferenceException.
        /// </summary>
        public LvTaskQuestion(LvTaskQuestion taskQuestion)
        {
            Sequence = taskQuestion.Sequence;
            Type = taskQuestion.Type;
            Question = taskQuestion.Question;
            Description = taskQuestion.Description;
            IsRequired = taskQuestion.IsRequired;
            Data = taskQuestion.Data;
            AnswerText = taskQuestion.AnswerText;
            IsRequiredDisplayVisible = taskQuestion.IsRequiredDisplayVisible;
            MediaAttachmentModel = new AttachmentQuestionModel(taskQuestion.MediaAttachmentModel);
            DropdownOptionModel = taskQuestion.DropdownOptionModel;
            SelectedDropdownOption = taskQuestion.SelectedDropdownOption;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is read once and skipped when it is null, so raising the event with no
        /// subscribers does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
