var shared = null;
var form = document.getElementById('wallpost');
var preview = document.getElementById('preview');

function send(url, body, type) {
    return fetch(url, { method: 'POST', headers: { 'Content-Type': type }, body: body }).then(function (r) { return r.json(); });
}

form.link.onchange = function () {
    send('/Profile/StreamData', 'url=' + encodeURIComponent(form.link.value), 'application/x-www-form-urlencoded').then(function (data) {
        shared = data;
        preview.innerHTML = data.StreamData;
    });
};

form.onsubmit = function (e) {
    e.preventDefault();
    var body = { Post: { Message: form.message.value }, Source: shared ? shared.ShareThis : '', FeedSourceDetail: shared };
    send('/api/WallPost', JSON.stringify(body), 'application/json').then(function (post) {
        var div = document.createElement('div');
        div.className = 'post';
        div.innerHTML = '<b></b> <span></span><div>' + preview.innerHTML + '</div><ul></ul><form class="comment" data-post="' + post.postId +
            '"><input type="text" name="message" /> <input type="submit" value="Comment" /></form>';
        div.querySelector('b').textContent = post.postedUserName;
        div.querySelector('span').textContent = post.postedMessage;
        var wall = document.getElementById('wall');
        wall.insertBefore(div, wall.firstChild);
        form.reset();
        preview.innerHTML = '';
        shared = null;
    });
};

document.addEventListener('submit', function (e) {
    var f = e.target;
    if (f.className != 'comment') return;
    e.preventDefault();
    send('/api/Comment', JSON.stringify({ PostId: f.dataset.post, Message: f.message.value }), 'application/json').then(function (c) {
        var li = document.createElement('li');
        li.textContent = c.name + ': ' + c.message;
        f.previousElementSibling.appendChild(li);
        f.reset();
    });
});
