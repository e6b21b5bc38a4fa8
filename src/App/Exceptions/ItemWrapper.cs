/*
 * Converts one engine item into the public object that represents it.
 */
namespace App.Exceptions {
	internal delegate object ItemWrapper(object item);
}
