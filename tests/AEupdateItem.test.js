// The dismiss script on a page with the client object model stand-in.
const test = require('node:test');
const assert = require('node:assert');
const fs = require('fs');
const path = require('path');
const vm = require('vm');
const createSP = require('../stubs/sp-client.js');

const script = fs.readFileSync(path.join(__dirname, '../src/GalriNix/Images/GalriNix/AEupdateItem.js'), 'utf8');

// runs the script's call on a page, resolves when the page reloads or shows an alert
function dismiss(lists, ...args) {
    return new Promise(resolve => {
        const page = { SP: createSP(lists), location: { reload: () => resolve('reload') }, alert: m => resolve('alert: ' + m) };
        vm.runInNewContext(script + '\njsomUpdateItem(...args);', Object.assign(page, { args }));
    });
}

test('jsomUpdateItem writes the value into the item, updates it and reloads the page', async () => {
    const lists = { JalsaZa: { 7: { Title: 'Mail outage', UserID: ',3,' } } };
    assert.strictEqual(await dismiss(lists, 7, 'JalsaZa', 'UserID', ',3,5,'), 'reload');
    assert.deepStrictEqual(lists.JalsaZa[7], { Title: 'Mail outage', UserID: ',3,5,' });
});

test('jsomUpdateItem shows the error and stays on the page when the item is gone', async () => {
    const lists = { JalsaZa: {} };
    assert.match(await dismiss(lists, 7, 'JalsaZa', 'UserID', ',5,'), /^alert: Item does not exist/);
    assert.deepStrictEqual(lists, { JalsaZa: {} });
});
