/*
 * Remembers the last text element position, runtime id and text field position so that repeated
 * checks report only real changes. SetInitialPosition stores a baseline without comparing.
 * HasPositionChanged compares against the stored values and then always stores the new ones, so a
 * second identical call returns false. Before any baseline exists, the stored positions are null,
 * so the first check reports a change.
 */
using DraleDex.UIAccess.Common.Model;
using System;

namespace DraleDex.UIAccess.Helpers
{
    // 1. No backing field for a non-nullable property is definitely assigned
    // 2. Field is never assigned to, and will always have its default value
#pragma warning disable 8618, 0649

    internal sealed class ElementPositionHelper
    {
        private readonly object _sync = new(); // برای اینکه همزمان از دو جا صدا زده نشود
        private PositionRectangle? _textElementPosition;
        private PositionRectangle? _textFieldPosition;
        private string _textElementRuntimeId = string.Empty;

        internal bool HasPositionChanged(PositionRectangle newTextElementPosition, string newTextElementRuntimeId,
            PositionRectangle newTextFieldPosition)
        {
            lock(_sync)
            {
                var isChanged =
                    !newTextElementPosition.Equals(_textElementPosition) ||
                    !_textElementRuntimeId.Equals(newTextElementRuntimeId) ||
                    !newTextFieldPosition.Equals(_textFieldPosition);
                SetPosition(newTextElementPosition, newTextElementRuntimeId, newTextFieldPosition);

                return isChanged;
            }
        }

        internal void SetInitialPosition(PositionRectangle textElementPosition, string textElementRuntimeId,
            PositionRectangle textFieldPosition)
        {
            lock (_sync)
            {
                SetPosition(textElementPosition, textElementRuntimeId, textFieldPosition);
            }
        }

        /// <summary>
        /// Callers must already hold _sync. The three values are written together so a comparison
        /// never sees a mix of old and new.
        /// </summary>
        private void SetPosition(PositionRectangle textElementPosition, string textElementRuntimeId,
            PositionRectangle textFieldPosition)
        {
            _textElementPosition = textElementPosition;
            _textElementRuntimeId = textElementRuntimeId;
            _textFieldPosition = textFieldPosition;
        }
    }
}
