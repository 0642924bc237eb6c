// Dismiss button of the GalriNix alerts web part: writes value into the field fieldName of item itemId in the
// list titled listTitle through SharePoint's client object model, then reloads the page.
function jsomUpdateItem(itemId, listTitle, fieldName, value) {
    var context = SP.ClientContext.get_current();
    var item = context.get_web().get_lists().getByTitle(listTitle).getItemById(itemId);
    item.set_item(fieldName, value);
    item.update();
    context.executeQueryAsync(function () {
        location.reload();
    }, function (sender, args) {
        alert(args.get_message());
    });
}
