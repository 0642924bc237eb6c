// Stand-in for SharePoint's JavaScript client object model, not SharePoint itself: the SP.ClientContext calls
// that AEupdateItem.js makes, on lists held in memory ({ title: { id: { field: value } } }). Item updates wait
// in the context until executeQueryAsync, which applies them and calls back later, as a request would.
function createSP(lists) {
    var current = null;

    function ListItem(context, listTitle, id) {
        this.context = context;
        this.listTitle = listTitle;
        this.id = id;
        this.values = {};
    }
    ListItem.prototype.set_item = function (name, value) { this.values[name] = value; };
    ListItem.prototype.update = function () { this.context.pending.push(this); };

    function ClientContext() { this.pending = []; }
    ClientContext.get_current = function () { return current || (current = new ClientContext()); };
    ClientContext.prototype.get_web = function () {
        var context = this;
        return { get_lists: function () { return { getByTitle: function (title) {
            return { getItemById: function (id) { return new ListItem(context, title, id); } };
        } }; } };
    };
    ClientContext.prototype.executeQueryAsync = function (succeeded, failed) {
        var pending = this.pending, sender = this;
        this.pending = [];
        setTimeout(function () {
            for (var i = 0; i < pending.length; i++) {
                var list = lists[pending[i].listTitle];
                var message = !list ? "List '" + pending[i].listTitle + "' does not exist."
                    : !list[pending[i].id] ? "Item does not exist. It may have been deleted by another user." : null;
                if (message) return failed(sender, { get_message: function () { return message; } });
                Object.assign(list[pending[i].id], pending[i].values);
            }
            succeeded(sender, {});
        }, 0);
    };
    return { ClientContext: ClientContext };
}

module.exports = createSP;
