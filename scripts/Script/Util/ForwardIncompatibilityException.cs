/*
 * An Exception subclass that only passes its message to the base.
 */
using System;

namespace Script.Util {
public class ForwardIncompatibilityException : Exception {
    public ForwardIncompatibilityException(string message) : base(message) {
    }
}}
