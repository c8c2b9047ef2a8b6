// Site-wide helpers that the views call.

// Bootstrap adds its jQuery interface only once the page has loaded, but the views call .modal()
// from their ready handlers, which run first.
$.fn.modal = function (action) {
    return this.each(function () {
        var modal = bootstrap.Modal.getOrCreateInstance(this);
        if (typeof action === 'string') modal[action]();
    });
};

// Whether the menu stays fixed at the top while scrolling ('true' or 'false'), kept in the browser.
function getFixedMenuStatus() {
    return localStorage.getItem('TMSFixedMenu') || 'false';
}

function setFixedMenuStatus(status) {
    localStorage.setItem('TMSFixedMenu', status);
}

// Shows a dismissible message above the page content.
function createAlertShow(message, alertClass) {
    var alert = $('<div class="alert alert-dismissible fade show" role="alert"></div>').addClass(alertClass).html(message);
    alert.append('<button type="button" class="btn-close" data-bs-dismiss="alert"></button>');
    $('main').prepend(alert);
}

// Column order of table.sortcoltable, kept in the browser under the given key.
var columnOrderKey = null;

function moveColumn(table, from, to) {
    table.find('tr').each(function () {
        var cells = $(this).children();
        if (from < cells.length && to < cells.length && from !== to) {
            if (from < to) cells.eq(from).insertAfter(cells.eq(to)); else cells.eq(from).insertBefore(cells.eq(to));
        }
    });
}

function columnNames(table) {
    return table.find('thead th').map(function () { return $(this).data('col') || $(this).text().trim(); }).get();
}

function sortTableColumns(key) {
    columnOrderKey = key;
    var table = $('table.sortcoltable');
    var order = JSON.parse(localStorage.getItem(key) || '[]');
    order.forEach(function (name, target) {
        var current = columnNames(table).indexOf(name);
        if (current >= 0) moveColumn(table, current, target);
    });
}

function makeColumnsDraggable() {
    var table = $('table.sortcoltable');
    var dragged = null;
    table.find('thead th').attr('draggable', 'true')
        .on('dragstart', function () { dragged = $(this).index(); })
        .on('dragover', function (e) { e.preventDefault(); })
        .on('drop', function (e) {
            e.preventDefault();
            moveColumn(table, dragged, $(this).index());
            if (columnOrderKey) localStorage.setItem(columnOrderKey, JSON.stringify(columnNames(table)));
        });
}

// Columns of table.hidecoltable that the user has hidden (PageColumnManager); a right click on a
// header hides that column.
function makeColumnsHideable(page) {
    var table = $('table.hidecoltable');
    var hide = function (index) { table.find('tr').each(function () { $(this).children().eq(index).hide(); }); };
    var colnames = [];
    table.find('thead th').not('.nothideable').each(function () {
        colnames.push({ ind: String($(this).index()), colname: $(this).data('col') || $(this).text().trim() });
    });
    var data = { page: page };
    colnames.forEach(function (c, i) { data['colnames[' + i + '].ind'] = c.ind; data['colnames[' + i + '].colname'] = c.colname; });
    $.post('/PageColumnManager/GetColumnsToBeRemoved', data, function (result) {
        (result.columnstoberemoved || []).forEach(function (c) {
            var th = table.find('thead th').filter(function () { return ($(this).data('col') || $(this).text().trim()) === c.colname; });
            if (th.length) hide(th.index());
        });
    });
    table.find('thead th').not('.nothideable').on('contextmenu', function (e) {
        e.preventDefault();
        var th = $(this);
        $.post('/PageColumnManager/RemoveColumn', { page: page, column: th.data('col') || th.text().trim() }, function () { hide(th.index()); });
    });
}
