/*
 * Generic contract for an owner of a grid of buttons, typed by the holder. Buttons are addressed
 * by a column and row ButtonPosition, with Get, TryGet and TryGetVisble lookup variants, and the
 * selected button is set from a UserButtonParameter. Autocast and progress are stored per
 * Tuple<int,int> key as delegates, so their values are computed each time they are called rather
 * than held fixed.
 */
using System;
using System.Collections.Generic;

namespace thrts.Game
{
    interface IEnableButton<ButtonHolder>
    {
        ButtonHolder Holder { get; }
        IEnumerable<ButtonCoreMember<ButtonHolder>> EnableButtons { get; }
        IEnumerable<UserButtonParameterHolder<ButtonHolder>> ButtonParameter { get; }
        ButtonCoreMember<ButtonHolder> SelectButton { get; }

        void SetSelectButton(UserButtonParameter<ButtonHolder> selectButtonParameter);
        UserButtonParameterHolder<ButtonHolder> GetButtonParameterHolder(ButtonPosition column, ButtonPosition row);
        UserButtonParameterHolder<ButtonHolder> TryGetButtonParameterHolder(ButtonPosition column, ButtonPosition row);
        UserButtonParameterHolder<ButtonHolder> TryGetVisbleButtonParameterHolder(ButtonPosition column, ButtonPosition row);
        void SetDefaultButton();

        System.Func<ButtonHolder, AutoCast<ButtonHolder>> GetButtonAutoCast(Tuple<int, int> buttonHolderKey);
        void SetButtonAutoCast(Tuple<int, int> buttonHolderKey, System.Func<ButtonHolder, AutoCast<ButtonHolder>> value);

        System.Func<float> GetButtonProgress(Tuple<int , int > buttonHolderKey);
        void SetButtonProgress(Tuple<int, int> buttonHolderKey, System.Func<float> value);
    }
}
