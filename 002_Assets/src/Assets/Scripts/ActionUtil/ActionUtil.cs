using System;
using System.Collections.Generic;

using Race_Hub_Scripts.Services;

/// <summary>
/// Util class to safely execute any predefined actions in a list or a single instance
/// using the ErrorInformer as much as possible.
/// </summary>
public static class ActionUtil
{
    //EXECUTE ACTIONS

    /// <summary>
    /// Execute a list of actions and add errors to the ErrorInformer whenever
    /// something in the list is also null
    /// </summary>
    /// <param name="actions">List of actions to execute</param>
    public static void RunActionList(this List<Action> actions)
    {
        //copy the list before running it
        List<Action> actionsCopy = new List<Action>(actions);

        //get the actions from the list actionsCopy and execute all
        foreach (Action action in actionsCopy)
        {
            // Check if the action is not a static method AND the target is null
            if (IsActionNotStaticAndNull(action))
            {
                ErrorInformer.AddErrorWithTrace("Action target is null and not static, skipping");
                continue;
            }

            // An exception here ends the loop, so later actions in the list do not run. A null
            // entry already throws above, when its Target is read.
            action.Invoke();
        }
    }

    /// <summary>
    /// Execute a list of actions, with the extra option to set a try/catch statement around them
    /// </summary>
    /// <param name="actions">List of actions to execute</param>
    /// <returns>True if a try/catch exception was encountered, false if actions succeeded</returns>
    public static bool TryRunActionList(List<Action> actions)
    {
        // Set only when an action throws. Skipped entries leave it false.
        bool error = false;
        foreach (var element in new List<Action>(actions))
        {
            try
            {
                // The check sits inside the try, so a null entry throws here and is recorded as an
                // exception instead of ending the loop.
                if (IsActionNotStaticAndNull(element))
                {
                    ErrorInformer.AddErrorWithTrace("Action target is null and not static, skipping");
                    continue;
                }

                element.Invoke();
            }
            catch (Exception e)
            {
                // Keep going after a failure so one bad action does not stop the rest.
                error = true;
                ErrorInformer.AddException(e);
            }
        }

        return error;
    }

    /// <summary>
    /// Execute a list of actions with one variable which gets passed in.
    /// Use this ONLY if every action takes in the same type.
    /// </summary>
    /// <typeparam name="T">Type of the list of actions, which all of the actions should have a single input</typeparam>
    /// <param name="actions">List of actions</param>
    /// <param name="variable">Variable to pass in to the list of actions</param>
    public static void RunActionListWithArguments<T>(this List<Action<T>> actions, T variable)
    {
        // The same copy-then-run rule as RunActionList. The same variable goes to every action, so
        // if one action changes a mutable argument, the actions after it see the change.
        foreach (var element in new List<Action<T>>(actions))
        {
            if (IsActionNotStaticAndNull(element))
            {
                ErrorInformer.AddErrorWithTrace("Action target is null and not static, skipping");
                continue;
            }

            element.Invoke(variable);
        }
    }

    public static void RunActionListWithArguments<T, T2>(this List<Action<T, T2>> actions, T variableT, T2 variableT2)
    {
        foreach (var element in new List<Action<T, T2>>(actions))
        {
            if (IsActionNotStaticAndNull(element))
            {
                ErrorInformer.AddErrorWithTrace("Action target is null and not static, skipping");
                continue;
            }

            element.Invoke(variableT, variableT2);
        }
    }

    public static void RunActionListWithArguments<T, T2, T3>(this List<Action<T, T2, T3>> actions, T variableT, T2 variableT2, T3 variableT3)
    {
        foreach (var element in new List<Action<T, T2, T3>>(actions))
        {
            if (IsActionNotStaticAndNull(element))
            {
                ErrorInformer.AddErrorWithTrace("Action target is null and not static, skipping");
                continue;
            }

            element.Invoke(variableT, variableT2, variableT3);
        }
    }

    /// <summary>
    /// Execute a list of actions with one variable which gets passed in.
    /// Use this ONLY if every action takes in the same type.
    /// </summary>
    /// <typeparam name="T">Type of the list of actions, which all of the actions should have a single input</typeparam>
    /// <param name="actions">List of actions</param>
    /// <param name="variable">Variable to pass in to the list of actions</param>
    /// <returns>True if a try/catch exception was encountered, false if actions succeeded</returns>
    public static bool TryRunActionListWithT<T>(List<Action<T>> actions, T variable)
    {
        bool error = false;
        foreach (var action in new List<Action<T>>(actions))
        {
            try
            {
                if (IsActionNotStaticAndNull(action))
                {
                    ErrorInformer.AddErrorWithTrace("Action target is null and not static, skipping");
                    continue;
                }

                action.Invoke(variable);
            }
            catch (Exception e)
            {
                error = true;
                ErrorInformer.AddException(e);
            }
        }

        return error;
    }

    /// <summary>
    /// Executes the the following action and checks whether it succeeded, otherwise retries again x amount of times
    /// </summary>
    /// <param name="action">Action to execute</param>
    /// <param name="retries">can never be 0</param>
    /// <returns></returns>
    public static bool ExecuteActionWithRetries(Func<bool> action, uint retries = 1)
    {
        // retries counts total attempts, not extra ones. 1 runs the action once, 3 runs it at most
        // three times, and 0 returns false without calling it.
        for (int i = 0; i < retries; i++)
        {
            // Check if the action is not a static method AND the target is null
            if (IsActionNotStaticAndNull(action))
            {
                // The target cannot change between attempts, so this logs once per attempt and the
                // method then returns false.
                ErrorInformer.AddErrorWithTrace("Action target is null and not static, skipping");
                continue;
            }

            bool result = action();
            // Stops at the first true. A false from the last attempt, or a skipped attempt, ends
            // in false.
            if (result)
            {
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Executes the the following action and checks whether it succeeded, otherwise retries again x amount of times
    /// </summary>
    /// <param name="action">Action to execute</param>
    /// <param name="retries">can never be 0</param>
    /// <returns></returns>
    public static bool ExecuteActionWithRetries<T1>(Func<T1, bool> action, T1 variableT1, uint retries = 1)
    {
        for (int i = 0; i < retries; i++)
        {
            // Check if the action is not a static method AND the target is null
            if (IsActionNotStaticAndNull(action))
            {
                ErrorInformer.AddErrorWithTrace("Action target is null and not static, skipping");
                continue;
            }

            bool result = action(variableT1);
            if (result)
            {
                return true;
            }
        }

        return false;

    }

    // Checks if the action's target is null AND it's not a static method
    private static bool IsActionNotStaticAndNull(Action action)
    {
        // A static method has no target, so a null Target alone is not a failure. Only an instance
        // method bound to no object is skipped. Each overload below repeats this same test for
        // another delegate shape.
        return action.Target == null && !action.Method.IsStatic;
    }

    // Overload for Action<T>
    private static bool IsActionNotStaticAndNull<T>(Action<T> action)
    {
        return action.Target == null && !action.Method.IsStatic;
    }

    // Overload for Action<T1, T2>
    private static bool IsActionNotStaticAndNull<T1, T2>(Action<T1, T2> action)
    {
        return action.Target == null && !action.Method.IsStatic;
    }

    // Overload for Action<T1, T2, T3>
    private static bool IsActionNotStaticAndNull<T1, T2, T3>(Action<T1, T2, T3> action)
    {
        return action.Target == null && !action.Method.IsStatic;
    }

    // Overload for Func<T>
    private static bool IsActionNotStaticAndNull<T>(Func<T> action)
    {
        return action.Target == null && !action.Method.IsStatic;
    }

    // Overload for Func<T, TResult>
    private static bool IsActionNotStaticAndNull<T, K>(Func<T, K> action)
    {
        return action.Target == null && !action.Method.IsStatic;
    }
}
