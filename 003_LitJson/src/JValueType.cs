/*
 * Lists JSON value kinds; Unknown, as member zero, is the default.
 */
namespace LitJson {
    using System;

    public enum JValueType {

        Unknown,
        Int,
        Float,
        Bool,
        String,
        Object,
        Array,

    }
}
