/*
 * Holds the InputMethod entries that HotKeyReader polls, and lets callers edit them by id and
 * attach callbacks. GetInputMethod hands out the live list, so changes show up on the next poll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HotKey
{
    public class HotKeyTable
    {
        private List<InputMethod> inputMethods = new List<InputMethod>();

        public HotKeyTable(List<InputMethod> _inputMethods)
        {
            // Keeps the caller's list itself, not a copy.
            inputMethods = _inputMethods;
        }

        public void AddInputMethod(InputMethod _inputMethod)
        {
            inputMethods.Add(_inputMethod);
        }

        /// <summary>
        /// When several entries share the id, only the last match is removed; an unknown id does
        /// nothing.
        /// </summary>
        public void RemoveInputMethod(string _inputID)
        {
            InputMethod input=null;
            foreach (var method in inputMethods)
            {
                if (method.id == _inputID)
                {
                    input = method;
                }
            }
            if (input != null)
            {
                inputMethods.Remove(input);
            }
        }

        /// <summary>
        /// Replaces the list, so a list obtained earlier from GetInputMethod or passed to the
        /// constructor keeps its entries.
        /// </summary>
        public void ClearTable()
        {
            inputMethods = new List<InputMethod>();
        }

        public List<InputMethod> GetInputMethod()
        {
            // Adding or removing entries from inside a callback changes the list the reader is
            // enumerating, and List enumeration throws on that.
            return inputMethods;
        }

        /// <summary>
        /// Replaces all three callbacks on every entry with this id. Null arguments leave them
        /// null, which the reader's ?.Invoke skips.
        /// </summary>
        public void SetAction(string id,Action _startCallBack, Action _triggeringCallBack, Action _endCallBack)
        {
            foreach (var input in inputMethods)
            {
                if (input.id == id)
                {
                    input.startCallBack = null;
                    input.startCallBack += _startCallBack;
                    input.triggeringCallBack = null;
                    input.triggeringCallBack += _triggeringCallBack;
                    input.endCallBack = null;
                    input.endCallBack += _endCallBack;
                }
            }
        }
    }
}
